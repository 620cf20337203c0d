using System;
using System.Collections.Generic;
using System.Linq;

namespace Talroto.Interpreters
{
	/// <summary>
	/// A builder class that configures a <see cref="InterpreterFactory"/> instance.
	/// </summary>
	public sealed class InterpreterFactoryBuilder
	{
		private readonly List<Func<string, Interpreter>> InterpreterFactoryDelegates = new List<Func<string, Interpreter>>();

		/// <summary>
		/// Registers an <see cref="Interpreter"/> instance.
		/// </summary>
		public InterpreterFactoryBuilder RegisterInterpreter(Func<string, bool> namePredicate, Interpreter instance)
		{
			if (namePredicate == null)
				throw new ArgumentNullException("namePredicate");

			if (instance == null)
				throw new ArgumentNullException("instance");

			// The same instance is returned for every matching name, so a registered interpreter
			// is shared and must cope with repeated use.
			InterpreterFactoryDelegates.Add(name =>
			{
				if (!namePredicate(name))
					return null;

				return instance;
			});

			return this;
		}

		/// <summary>
		/// Creates a new <see cref="InterpreterFactory"/> instance based on the values configured on this
		/// builder.
		/// </summary>
		public InterpreterFactory CreateFactory()
		{
			// Copies the list, so registrations made after this call do not change the factory.
			return new InterpreterFactory(InterpreterFactoryDelegates.ToArray());
		}
	}
}
