/*
 * An EntryCell with an added plain TextColor property, not a bindable one; the constructor sets
 * nothing.
 */
using Android.Views;
using AldeTro.UI.ListTemplate;
using Xamarin.Forms;
using XExpressionUtil = Talroto.Linq.Expressions.ExpressionUtil;

namespace AldeTro.UI.Forms
{
	public class ExtendedEntryCell : Xamarin.Forms.EntryCell
	{
		public Color TextColor { get; set; }

		public ExtendedEntryCell()
		{
			
		}
	}
}
