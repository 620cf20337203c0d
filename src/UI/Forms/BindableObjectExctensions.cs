/*
 * Sets BindingContext and binds targetProperty to the expression's property in one call, returning
 * the object for chaining. Because each call replaces BindingContext, chained calls with different
 * sources all bind against the last one.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;
using XExpressionUtil = Talroto.Linq.Expressions.ExpressionUtil;

namespace AldeTro.UI.Forms
{
	public static class BindableObjectExctensions
	{
		public static TBindableObject Bind<TBindableObject, TSource>(this TBindableObject bindableObject, BindableProperty targetProperty, TSource bindingContext, Expression<Func<TSource, object>> sourceProperty)
            where TBindableObject : BindableObject
		{
			bindableObject.BindingContext = bindingContext;
			bindableObject.SetBinding(targetProperty, sourceProperty);
			return bindableObject;
		}
	}
}
