// Stand-in for System.ServiceModel.Web (WCF web HTTP programming model): the WebInvoke attribute and its enums.
namespace System.ServiceModel.Web
{
    /// <summary>
    /// The format of a request or response body.
    /// </summary>
    public enum WebMessageFormat
    {
        Xml = 0,
        Json = 1
    }

    /// <summary>
    /// Whether request and response bodies are wrapped in an element named for the operation.
    /// </summary>
    public enum WebMessageBodyStyle
    {
        Bare = 0,
        Wrapped = 1,
        WrappedRequest = 2,
        WrappedResponse = 3
    }

    /// <summary>
    /// Marks a service operation as reached by an HTTP verb at a URI template; read by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : Attribute
    {
        /// <summary>
        /// Whether the bodies are wrapped.
        /// </summary>
        public WebMessageBodyStyle BodyStyle { get; set; }

        /// <summary>
        /// The HTTP verb.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// The format of the request body.
        /// </summary>
        public WebMessageFormat RequestFormat { get; set; }

        /// <summary>
        /// The format of the response body.
        /// </summary>
        public WebMessageFormat ResponseFormat { get; set; }

        /// <summary>
        /// The path and query of the operation, with {name} holes for its parameters.
        /// </summary>
        public string UriTemplate { get; set; }
    }
}
