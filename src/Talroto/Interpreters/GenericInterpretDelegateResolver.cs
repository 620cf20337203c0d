using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace Talroto.Interpreters
{
	/// <summary>
	/// A class that resolves <see cref="Interpreter.Interpret{T}"/>.
	/// </summary>
	internal sealed partial class GenericInterpretDelegateResolver
	{
		readonly Interpreter Interpreter;
		/// <summary>
		/// Keyed by the requested result type; concurrent because one resolver may be shared by
		/// threads calling Interpret(object, Type).
		/// </summary>
		readonly ConcurrentDictionary<Type, Func<object, object>> InterpretDelegatesByReturnType = new ConcurrentDictionary<Type, Func<object, object>>();

		/// <summary>
		/// Initialises a new instance.
		/// </summary>
		internal GenericInterpretDelegateResolver(Interpreter interpreter)
		{
			Interpreter = interpreter;
		}

		/// <summary>
		/// Gets an interpret delegate from the given type.
		/// </summary>
		public Func<object, object> GetInterpretDelegate(Type type)
		{
			Func<object, object> interpreterDelegate;
			// A miss falls to GetInterpretDelegateSlow, which is expected to build and cache the
			// delegate; later calls for the same type come straight from the dictionary.
			if (!InterpretDelegatesByReturnType.TryGetValue(type, out interpreterDelegate))
				return GetInterpretDelegateSlow(type);

			return interpreterDelegate;
		}

		/// <summary>
		/// Pulls the MethodInfo out of a lambda such as x =&gt; x.Method(), so a method can be
		/// found without a name string.
		/// </summary>
		static MethodInfo InstanceMethod<T>(Expression<Action<T>> methodCall)
		{
			var body = methodCall.Body as MethodCallExpression;
			if (body == null)
				throw new InvalidOperationException("The given expression is not a MethodCallExpression");

			return body.Method;
		}
	}
}
