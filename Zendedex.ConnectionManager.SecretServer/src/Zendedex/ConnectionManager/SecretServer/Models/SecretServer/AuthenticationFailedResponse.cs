namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Dynamic;

    /// <summary>
    /// Returned when a user can't be authenticated 
    /// (e.g. incorrect password).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class AuthenticationFailedResponse
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AuthenticationFailedResponse" />.
        /// </summary>
        public AuthenticationFailedResponse()
        {
}
    /// <summary>
    /// Detailed message for why the error happened.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Message { get; set; }


}

}
