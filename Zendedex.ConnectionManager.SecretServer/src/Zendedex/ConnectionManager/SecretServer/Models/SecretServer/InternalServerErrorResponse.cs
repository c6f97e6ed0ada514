namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Dynamic;

    /// <summary>
    /// Returned when the server encounters an error.
    /// The response body contains additional information 
    /// about the error.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class InternalServerErrorResponse
    {
        /// <summary>
        /// Initializes a new instance of <see cref="InternalServerErrorResponse" />.
        /// </summary>
        public InternalServerErrorResponse()
        {
}
    /// <summary>
    /// Additional details about the error.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string Message { get; set; }
    
    /// <summary>
    /// On some internal errors, an exception message is returned.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("exceptionMessage", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string ExceptionMessage { get; set; }
    
    /// <summary>
    /// The type of the exception returned (e.g. NullReferenceException).
    /// </summary>
    [Newtonsoft.Json.JsonProperty("exceptionType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string ExceptionType { get; set; }
    
    /// <summary>
    /// A stack trace for the exception.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("stackTrace", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string StackTrace { get; set; }


}

}
