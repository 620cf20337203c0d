namespace Talroto.Interpreters.Specialised
{
	/// <summary>
	/// An interpreter that does nothing - returns the parameter that was passed in.
	/// </summary>
	public sealed class PassThroughInterpreter : Interpreter
	{
		/// <summary>
		/// Gets an instance of this interpreter.
		/// </summary>
		public static PassThroughInterpreter Instance { get; } = new PassThroughInterpreter();

		/// <summary>
		/// Private: the stateless Instance is the only object of this type.
		/// </summary>
		private PassThroughInterpreter()
		{
		}

		/// <summary>
		/// Returns the parameter that was passed in.
		/// </summary>
		public override object Interpret(object input)
		{
			return input;
		}
	}
}
