// Talroto replacement, written from the app's calls to the maker's library: the Interpret delegate built for a type.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Talroto.Interpreters
{
	internal sealed partial class GenericInterpretDelegateResolver
	{
		/// <summary>
		/// <see cref="Interpreter.Interpret{T}"/> with its type argument open.
		/// </summary>
		static readonly MethodInfo OpenInterpretMethod = InstanceMethod<Interpreter>(i => i.Interpret<object>(null)).GetGenericMethodDefinition();

		/// <summary>
		/// Builds a delegate that calls <see cref="Interpreter.Interpret{T}"/> of this resolver's
		/// interpreter with T set to the given type, caches it and returns it.
		/// </summary>
		Func<object, object> GetInterpretDelegateSlow(Type type)
		{
			var input = Expression.Parameter(typeof(object), "input");
			var call = Expression.Call(Expression.Constant(Interpreter), OpenInterpretMethod.MakeGenericMethod(type), input);
			var interpret = Expression.Lambda<Func<object, object>>(Expression.Convert(call, typeof(object)), input).Compile();

			return InterpretDelegatesByReturnType.GetOrAdd(type, interpret);
		}
	}
}
