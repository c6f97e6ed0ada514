namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Dynamic;

    /// <summary>
    /// ApiTokenViewModel
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ApiTokenViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ApiTokenViewModel" />.
        /// </summary>
        public ApiTokenViewModel()
        {
}
    [Newtonsoft.Json.JsonProperty("generatedToken", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public ViewFieldValueOfString GeneratedToken { get; set; }


}

}
