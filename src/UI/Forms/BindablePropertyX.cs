using System;
using System.Linq.Expressions;
using Xamarin.Forms;
using XExpressionUtil = Talroto.Linq.Expressions.ExpressionUtil;

namespace AldeTro.UI.Forms
{
    public static class BindablePropertyX
    {
        /// <summary>
        /// *Simplified* BindableProprty declaration.
        /// </summary>
        /// <param name="getter">Public CLR Accessor. Must follow naming convention of {PropertyName}Property</param>
        /// <param name="defaultValue">Internal property default value</param>
        /// <param name="defaultBindingMode">Default mode to bind to BindableProperty</param>
        /// <param name="propertyChanged">Callback to be invoked when a value binds to property</param>
        public static BindableProperty Create<TControl, TReturn>(Expression<Func<TControl, TReturn>> getter, TReturn defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate propertyChanged = null, BindableProperty.BindingPropertyChangingDelegate propertyChanging = null)
        {
            return BindableProperty.Create(propertyName: XExpressionUtil.MemberName(getter),
                                          returnType: typeof(TReturn),
                                          declaringType: typeof(TControl),
                                          defaultValue: defaultValue,
                                          defaultBindingMode: defaultBindingMode,
                                          propertyChanging: propertyChanging,
                                          propertyChanged: propertyChanged);
        }
    }
}
