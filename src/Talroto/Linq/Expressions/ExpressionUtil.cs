// Talroto replacement, written from the app's calls to the maker's library: helpers for expression trees.
using System;
using System.Linq.Expressions;

namespace Talroto.Linq.Expressions
{
	/// <summary>
	/// Helpers for expression trees.
	/// </summary>
	public static class ExpressionUtil
	{
		/// <summary>
		/// The name of the member that the expression's body reads, such as "Name" for x =&gt; x.Name.
		/// </summary>
		public static string MemberName<T, TResult>(Expression<Func<T, TResult>> expression)
		{
			var body = expression.Body;
			while (body is UnaryExpression unary && (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked))
				body = unary.Operand;

			if (body is MemberExpression member)
				return member.Member.Name;

			throw new ArgumentException("The expression does not read a member: " + expression, nameof(expression));
		}

		/// <summary>
		/// The negation of a predicate, over the same parameter, so that query providers can
		/// translate it.
		/// </summary>
		public static Expression<Func<T, bool>> Not<T>(this Expression<Func<T, bool>> predicate)
		{
			return Expression.Lambda<Func<T, bool>>(Expression.Not(predicate.Body), predicate.Parameters);
		}
	}
}
