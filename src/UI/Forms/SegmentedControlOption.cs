namespace AldeTro.UI.Forms
{
	/// <summary>
	/// One option of a <see cref="SegmentedControl"/>.
	/// </summary>
	public class SegmentedControlOption : Xamarin.Forms.View
	{
	}
}
