using Xamarin.Forms;

namespace AldeTro.UI.Forms
{
	/// <summary>
	/// Helper class for calculating the bounds of a view inside a container.
	/// </summary>
	public static class BoundsCalculation
	{
		/// <summary>
		/// Returns the bounds of a view that fits and is centered in the container. 
		/// </summary>
		public static Rectangle ScaleToFitAndCenter(Size viewSize, Size containerSize)
		{
			var size = ScaleToFit(viewSize, containerSize);
			return new Rectangle((containerSize.Width - size.Width) / 2,
						  (containerSize.Height - size.Height) / 2,
						  size.Width, size.Height);
		}

		/// <summary>
		/// Calculates the size needed to fit the passed in view into the passed in container, keeping the aspect ratio
		/// and resizing as large as possible.
		/// </summary>
		public static Size ScaleToFit(Size viewSize, Size containerSize)
		{
			// A zero height gives an infinite ratio or NaN, so callers need non-zero sizes.
			var ratio = viewSize.Width / viewSize.Height;

			double scaledWidth, scaledHeight;
			// When the container is wider than the view, height is the limit; otherwise width is.
			// For example, 100x50 in 200x200 gives ratio 2, so the result is 200x100.
			if ((containerSize.Width / containerSize.Height) > ratio)
			{
				scaledHeight = containerSize.Height;
				scaledWidth = (containerSize.Height * ratio);
			}
			else
			{
				scaledWidth = containerSize.Width;
				scaledHeight = (containerSize.Width / ratio);
			}

			return new Size(scaledWidth, scaledHeight);
		}
	}
}
