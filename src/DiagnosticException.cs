using System;

namespace AldeTro
{
    /// <inheritdoc />
    /// <summary>
    /// DiagnosticException is a standalone exception which 
    /// has no context. This is used for logging purposes.
    /// </summary>
    [Serializable]
    public sealed class DiagnosticException : Exception
    {
        /// <summary>
        /// Only a message constructor is offered, so it carries no inner exception.
        /// </summary>
        public DiagnosticException(string message) : base(message)
        {
        }
    }
}
