using System;

namespace AldeTro
{
    /// <summary>
    ///     When we break the build we want to know about it, so throw this into Insights
    ///     to report the problem.
    /// </summary>
    public class VersionParseError : Exception
    {
        /// <summary>
        /// These constructors follow the usual exception pattern.
        /// </summary>
        public VersionParseError()
        {
            
        }

        public VersionParseError(string message)
            : base(message)
        {
            
        }

        public VersionParseError(string message, Exception innerException) : base (message, innerException)
        {
            
        }
    }
}
