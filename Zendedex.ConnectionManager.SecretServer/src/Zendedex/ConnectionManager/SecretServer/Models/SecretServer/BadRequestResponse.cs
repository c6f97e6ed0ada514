namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Dynamic;

    /// <summary>
    /// Returned when encountering model validation errors.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class BadRequestResponse
    {
        /// <summary>
        /// Initializes a new instance of <see cref="BadRequestResponse" />.
        /// </summary>
        public BadRequestResponse()
        {
}
    /// <summary>
    /// Detailed message for why the error happened.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Message { get; set; }
    
    /// <summary>
    /// Additional details about the error.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("messageDetail", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string MessageDetail { get; set; }
    
    /// <summary>
    /// Special error code (when specified).
    /// </summary>
    [Newtonsoft.Json.JsonProperty("errorCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string ErrorCode { get; set; }
    
    /// <summary>
    /// A property-keyed dictionary of the model errors.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("modelState", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public object ModelState { get; set; }

    /// <summary>
    /// The HTTP status of the answer, set by the client when it builds this from a failed call.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int StatusCode { get; set; }


}

}
