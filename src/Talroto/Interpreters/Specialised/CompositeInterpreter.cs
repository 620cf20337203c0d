using System;
using System.Collections.Generic;

namespace Talroto.Interpreters.Specialised
{
	/// <summary>
	/// An interpreter that has a collection of below <see cref="Interpreters"/> interpreters.
	/// </summary>
	public sealed class CompositeInterpreter : Interpreter
	{
		private readonly Interpreter[] Interpreters;

		/// <summary>
		/// Creates a composite interpreter.
		/// </summary>
		public CompositeInterpreter(params Interpreter[] interpreters)
		{
			if (interpreters == null)
				throw new ArgumentNullException("interpreters");

			this.Interpreters = interpreters;
		}

		/// <summary>
		/// Executes each interpreter in the below collection until one works.
		/// </summary>
		public override object Interpret(object input)
		{
			// Every failure is kept, so the thrown InterpreterException carries all of them in one
			// AggregateException.
			List<Exception> exceptions = new List<Exception>();
			foreach (var interpreter in Interpreters)
			{
				try
				{
					// The first interpreter that returns without throwing wins, even when it
					// returns null.
					return interpreter.Interpret(input);
				}
				catch (Exception exception)
				{
					exceptions.Add(exception);
					continue;
				}
			}
			throw new InterpreterException("Unable to interpret input.", new AggregateException(exceptions));
		}

		/// <summary>
		/// Interprets the given object and converts to the specified type.
		/// </summary>
		public override T Interpret<T>(object input)
		{
			// Unlike the untyped overload, failures here are dropped and an
			// InvalidOperationException with no inner exception is thrown.
			foreach (var interpreter in Interpreters)
			{
				try
				{
					return interpreter.Interpret<T>(input);
				}
				catch (Exception)
				{
					continue;
				}
			}
			throw new InvalidOperationException("Unable to interpret input.");
		}
	}
}
