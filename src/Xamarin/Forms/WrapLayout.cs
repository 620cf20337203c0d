/*
 * Arranges visible children in rows that wrap when the width runs out (horizontal), or in columns
 * that wrap when the height runs out (vertical). Measuring walks the children once to estimate the
 * total size. LayoutChildren walks them again, measuring each child and placing it at a running
 * offset. Changing any of the three bindable properties forces a new layout.
 */
using System;
using System.Linq;
using AldeTro.UI.Forms;
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class WrapLayout : Layout<View>
	{
		public static readonly BindableProperty RightAlignProperty = BindablePropertyX.Create<WrapLayout, bool>(
			w => w.RightAlign, false, BindingMode.OneWay,
			(bindable, oldValue, newValue) =>
			{
				var control = (WrapLayout)bindable;
				control.ForceLayout();
			}
		);

		public static readonly BindableProperty OrientationProperty =
			BindablePropertyX.Create<WrapLayout, StackOrientation>(x => x.Orientation,
				StackOrientation.Vertical, BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) => { ((WrapLayout)bindable).OnSizeChanged(); });
		
		public static readonly BindableProperty SpacingProperty =
			BindablePropertyX.Create<WrapLayout, double>(x => x.Spacing, 6, BindingMode.OneWay,
				propertyChanged: (bindable, oldvalue, newvalue) => { ((WrapLayout)bindable).OnSizeChanged(); });

		public bool RightAlign
		{
			get { return (bool)GetValue(RightAlignProperty); }
			set { SetValue(RightAlignProperty, value); }
		}

		public StackOrientation Orientation
		{
			get { return (StackOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value); }
		}

		void OnSizeChanged()
		{
			ForceLayout();
		}

		/// <summary>
		/// Clamps each constraint to any fixed WidthRequest or HeightRequest and to at least zero.
		/// Infinity is kept as is, so an unbounded axis never wraps. Orientation then picks the
		/// pass.
		/// </summary>
		[Obsolete("Use Measure")]
		protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
		{
			// If there is a fixed width or height set, reevaluate the constraints to ensure they never 
			// ask for more area than this fixed dimension
			if (WidthRequest > 0)
				widthConstraint = Math.Min(widthConstraint, WidthRequest);

			if (HeightRequest > 0)
				heightConstraint = Math.Min(heightConstraint, HeightRequest);

			var internalWidthConstraint = double.IsPositiveInfinity(widthConstraint) ? double.PositiveInfinity : Math.Max(0, widthConstraint);
			var internalHeightConstraint = double.IsPositiveInfinity(heightConstraint) ? double.PositiveInfinity : Math.Max(0, heightConstraint);

			if (Orientation == StackOrientation.Horizontal)
			{
				return DoHorizontalMeasure(internalWidthConstraint, internalHeightConstraint);
			}
			else
			{
				return DoVerticalMeasure(internalWidthConstraint, internalHeightConstraint);
			}
		}

		/// <summary>
		/// Stacks children down a column and starts a new one when the next child would pass the
		/// height. The reported width is the widest child times the column count; the height is the
		/// tallest column. For example, heights 40, 40, 40 with Spacing 6 and a height of 100 give
		/// totals 46, then 92, then 138, which overflows, so there are two columns and the tallest
		/// is 92.
		/// </summary>
		SizeRequest DoVerticalMeasure(double widthConstraint, double heightConstraint)
		{
			var columnCount = 1;
			var maxRowWidth = 0.0;
			var rowHeight = 0.0;
			var minWidth = 0.0;
			var minHeight = 0.0;
			var maxColumnHeight = 0.0;
			var index = -1;
			// As in the horizontal pass and the layout pass, hidden children take no space.
			foreach (var view in Children.Where(c => c.IsVisible))
			{
				index++;

				var result = view.Measure(widthConstraint, heightConstraint);
				maxRowWidth = Math.Max(maxRowWidth, result.Request.Width);

				// The first child never starts a new column, even if it alone is taller than the
				// constraint.
				var newHeight = rowHeight + result.Request.Height + Spacing;

				// if we're out of height, reset to 0 height and increment column counter
				if (index != 0 && newHeight > heightConstraint)
				{
					columnCount++;
					maxColumnHeight = Math.Max(rowHeight, maxColumnHeight);
					rowHeight = result.Request.Height;
				}
				else
				{
					rowHeight = newHeight;
				}

				// Minimums are the single largest child minimum on each axis, not sums.
				minHeight = Math.Max(minHeight, result.Minimum.Height);
				minWidth = Math.Max(minWidth, result.Minimum.Width);
			}

			if (columnCount > 1)
			{
				rowHeight = Math.Max(rowHeight, maxColumnHeight);
				maxRowWidth *= columnCount;
			}

			return new SizeRequest(new Size(maxRowWidth, rowHeight), new Size(minWidth, minHeight));
		}

		/// <summary>
		/// Runs the same pass along the width. The reported width is the widest row; the height is
		/// the tallest child per row, with Spacing between rows. For example, with a tallest child
		/// of 30, Spacing 6 and three rows: (30 + 6) * 3 - 6 = 102.
		/// </summary>
		SizeRequest DoHorizontalMeasure(double widthConstraint, double heightConstraint)
		{
			var rowCount = 1;
			var rowWidth = 0.0;
			var maxColumnHeight = 0.0;
			var minWidth = 0.0;
			var minHeight = 0.0;
			var maxRowWidth = 0.0;

			var index = -1;
			foreach (var view in Children.Where(c => c.IsVisible))
			{
				index++;

				var result = view.Measure(widthConstraint, heightConstraint);
				maxColumnHeight = Math.Max(maxColumnHeight, result.Request.Height);

				var newWidth = rowWidth + result.Request.Width + Spacing;

				// if we're out of width, reset to 0 width and increment row counter
				if (index != 0 && newWidth > widthConstraint)
				{
					rowCount++;
					maxRowWidth = Math.Max(rowWidth, maxRowWidth);
					rowWidth = result.Request.Width;
				}
				else
				{
					rowWidth = newWidth;
				}

				minHeight = Math.Max(minHeight, result.Minimum.Height);
				minWidth = Math.Max(minWidth, result.Minimum.Width);
			}

			if (rowCount > 1)
			{
				rowWidth = Math.Max(rowWidth, maxRowWidth);
				maxColumnHeight = ((maxColumnHeight + Spacing) * rowCount) - Spacing;
			}

			return new SizeRequest(new Size(rowWidth, maxColumnHeight), new Size(minWidth, minHeight));
		}

		/// <summary>
		/// Places each child at its requested size and wraps when the child's far edge would pass
		/// the allotted height (vertical) or width (horizontal).
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			int index = -1;

			if (Orientation == StackOrientation.Vertical)
			{
				var maxColumnWidth = 0.0;
				// In this branch xPos carries the vertical offset and yPos the horizontal one. A
				// wrap resets xPos to y and moves yPos right by the widest child of the finished
				// column plus Spacing.
				var xPos = y;
				var yPos = x;
				foreach (var view in Children.Where(c => c.IsVisible))
				{
					index++;

					var result = view.Measure(width, height);
					var viewWidth = result.Request.Width;
					var viewHeight = result.Request.Height;

					if (index != 0 && xPos + viewHeight > height)
					{
						xPos = y;
						yPos += maxColumnWidth + Spacing;
						maxColumnWidth = 0;
					}
					maxColumnWidth = Math.Max(maxColumnWidth, viewWidth);
					var rect = new Rectangle(yPos, xPos, viewWidth, viewHeight);

					LayoutChildIntoBoundingRegion(view, rect);
					xPos += rect.Height + Spacing;
				}
			}
			else
			{
				double maxRowHeight = 0d;
				double rowYPos = y;
				double rowXPos = x;

				foreach (var view in Children.Where(c => c.IsVisible))
				{
					index++;

					var request = view.Measure(width, height);
					var viewWidth = request.Request.Width;
					var viewHeight = request.Request.Height;

					// Any child except the first that would pass the right edge starts a new row,
					// placed below the tallest child of the current row plus Spacing.
					if (index != 0 && rowXPos + viewWidth > width)
					{
						rowXPos = x;
						rowYPos += maxRowHeight + Spacing;
						maxRowHeight = 0;
					}

					maxRowHeight = Math.Max(maxRowHeight, viewHeight);

					var rect = new Rectangle(rowXPos, rowYPos, viewWidth, viewHeight);

					LayoutChildIntoBoundingRegion(view, rect);

					rowXPos += rect.Width + Spacing;
				}
			}
		}
	}
}
