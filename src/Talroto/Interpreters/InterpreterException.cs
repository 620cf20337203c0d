using System;

namespace Talroto.Interpreters
{
	/// <summary>
	/// Represents an exception thrown during interpretation.
	/// </summary>
	public sealed class InterpreterException : Exception
	{
		/// <summary>
		/// Internal constructor: only this assembly can raise it, and callers only catch it.
		/// </summary>
		internal InterpreterException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
