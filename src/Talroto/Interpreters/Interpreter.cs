using System;

namespace Talroto.Interpreters
{
	/// <summary>
	/// A class that can interpret an input object and produce an output.
	/// </summary>
	public abstract class Interpreter
	{
		private readonly GenericInterpretDelegateResolver DelegateResolver;

		/// <summary>
		/// Interprets the given object.
		/// </summary>
		public abstract object Interpret(object input);

		/// <summary>
		/// Initialises a new instance.
		/// </summary>
		protected Interpreter()
		{
			// Each interpreter owns one resolver, so its delegate cache lives only as long as this
			// instance.
			DelegateResolver = new GenericInterpretDelegateResolver(this);
		}

		/// <summary>
		/// Interprets the given object and converts to the specified type.
		/// </summary>
		/// <typeparam name="T">The type to convert the interpretation result to.</typeparam>
		public virtual T Interpret<T>(object input)
		{
			object result = Interpret(input);
			return Convert<T>(result);
		}

		/// <summary>
		/// Interprets the given object and converts to an instance of the type specified by the given
		/// <see cref="Type"/> parameter.
		/// </summary>
		/// <returns>
		/// The result of interpreting the given object as an instance of <see cref="Type"/>
		/// <paramref name="resultType"/>.
		/// </returns>
		public object Interpret(object input, Type resultType)
		{
			return DelegateResolver
				.GetInterpretDelegate(resultType)
				.Invoke(input);
		}

		/// <summary>
		/// Converts the given value to the specified type.
		/// </summary>
		protected virtual T Convert<T>(object value)
		{
			// Checked before null, so a value already of type T is returned as is with no
			// ChangeType call.
			if (value is T)
				return (T)value;

			// Null and DBNull both map to default(T): 0 for int, null for string.
			if (value == null)
				return default(T);

			if (value is DBNull)
				return default(T);

			// ChangeType needs an IConvertible value; a mismatch such as "abc" to int throws
			// rather than returning a default.
			return (T)System.Convert.ChangeType(value, typeof(T));
		}
	}
}
