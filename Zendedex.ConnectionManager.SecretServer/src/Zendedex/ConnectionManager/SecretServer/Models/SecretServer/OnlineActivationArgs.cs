namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Dynamic;

    /// <summary>
    /// Arguments for a registration of an evaluation license.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class OnlineActivationArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="OnlineActivationArgs" />.
        /// </summary>
        public OnlineActivationArgs()
        {
}
    /// <summary>
    /// e-mail for eval license registration
    /// </summary>
    [Newtonsoft.Json.JsonProperty("email", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Email { get; set; }
    
    /// <summary>
    /// Name for eval license - the name of the instance to be evaluated.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Name { get; set; }
    
    /// <summary>
    /// Contact phone number
    /// </summary>
    [Newtonsoft.Json.JsonProperty("phoneNumber", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string PhoneNumber { get; set; }


}

}
