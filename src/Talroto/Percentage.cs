// Talroto replacement, written from the app's calls to the maker's library: whole percentages.
namespace Talroto
{
	/// <summary>
	/// Whole percentages.
	/// </summary>
	public static class Percentage
	{
		/// <summary>
		/// The share that count is of total, in whole percent rounded down; 0 when total is not
		/// positive.
		/// </summary>
		public static int Calculate(int count, int total)
		{
			if (total <= 0)
				return 0;

			return (int)(count * 100L / total);
		}
	}
}
