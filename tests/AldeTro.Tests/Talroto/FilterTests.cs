using System.Linq;
using Talroto.Linq;
using Xunit;

namespace AldeTro.Tests.TalrotoLibrary
{
	public class FilterTests
	{
		[Fact]
		public void CombinedFiltersKeepWhatPassesEveryStage()
		{
			var even = CollectionFilter.FromPredicate<int>(n => n % 2 == 0);
			var firstTwo = CollectionFilter.Create<int>(ns => ns.Take(2));

			Assert.Equal(new[] { 1, 2, 3 }, CollectionFilter.MustSatisfyAll<int>().Filter(new[] { 1, 2, 3 }));
			Assert.Equal(new[] { 2, 4 }, CollectionFilter.MustSatisfyAll(even, firstTwo).Filter(new[] { 1, 2, 3, 4, 6 }));
			Assert.Equal(new[] { 2 }, CollectionFilter.And(firstTwo, even).Filter(new[] { 1, 2, 3, 4, 6 }));
		}

		[Fact]
		public void FilterByProjectionKeepsItemsWhoseProjectionPasses()
		{
			var even = CollectionFilter.FromPredicate<int>(n => n % 2 == 0);

			var kept = even.FilterByProjection(new[] { "bb", "a", "dd", "ccc", "ee" }, s => s.Length);

			Assert.Equal(new[] { "bb", "dd", "ee" }, kept);
		}
	}
}
