using System;
using System.Collections.Generic;

namespace Talroto.Interpreters
{
	/// <summary>
	/// A class that contiains methods for creating <see cref="Interpreter"/> instances.
	/// </summary>
	public sealed class InterpreterFactory
	{
		private readonly Func<string, Interpreter>[] InterpreterFactoryDelegates;

		internal InterpreterFactory(Func<string, Interpreter>[] interpreterFactoryDelegates)
		{
			if (interpreterFactoryDelegates == null)
				throw new ArgumentNullException("interpreterFactoryDelegates");

			InterpreterFactoryDelegates = interpreterFactoryDelegates;
		}

		/// <summary>
		/// Gets an <see cref="Interpreter"/> instance.
		/// </summary>
		public Interpreter GetInterpreter(string name)
		{
			Interpreter instance;
			// An unknown name becomes KeyNotFoundException here; use TryGetInterpreter to avoid
			// the throw.
			if (!TryGetInterpreter(name, out instance))
				throw new KeyNotFoundException("Interpreter not found: '" + name + "'.");

			return instance;
		}

		/// <summary>
		/// Gets an <see cref="Interpreter"/> instance.
		/// </summary>
		public bool TryGetInterpreter(string name, out Interpreter interpreter)
		{
			// Delegates are tried in registration order and the first non-null result wins, so an
			// earlier broad predicate shadows later ones.
			foreach (var interpreterFactory in InterpreterFactoryDelegates)
			{
				var result = interpreterFactory(name);
				if (result != null)
				{
					interpreter = result;
					return true;
				}
			}

			interpreter = null;
			return false;
		}
	}
}
