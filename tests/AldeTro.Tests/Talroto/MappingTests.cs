using System;
using AldeTro.Sync.SyncStubs;
using Talroto;
using Talroto.Mapping;
using Xunit;

namespace AldeTro.Tests.TalrotoLibrary
{
	public class MappingTests
	{
		public interface IShared
		{
			string Name { get; set; }
		}

		public class Left : IShared
		{
			public string Name { get; set; }
			public int Extra { get; set; }
		}

		public class Right : IShared
		{
			public string Name { get; set; }
			public int Extra { get; set; }
			public int Other { get; set; }
		}

		[Fact]
		public void InterfaceMappingCopiesOnlyTheInterfacesProperties()
		{
			var target = new Right { Extra = 5 };

			var result = TypeMapping<IShared>.Default.Map(new Left { Name = "n", Extra = 9 }, target);

			Assert.Same(target, result);
			Assert.Equal("n", target.Name);
			Assert.Equal(5, target.Extra);
			Assert.Null(TypeMapping.Map<Left>(null, new Left()));
		}

		[Fact]
		public void CloneCopiesAndComparerSeesAnyMappedDifference()
		{
			var original = new Left { Name = "n", Extra = 1 };
			var clone = original.Clone();
			var comparer = new TypeMappingEqualityComparer<Left>();

			Assert.NotSame(original, clone);
			Assert.True(comparer.Equals(original, clone));
			Assert.Equal(comparer.GetHashCode(original), comparer.GetHashCode(clone));
			clone.Extra = 2;
			Assert.False(comparer.Equals(original, clone));
		}

		[Fact]
		public void MapperCopiesByNameAndMapAllRequiresEverySourceProperty()
		{
			var copy = Mapper.Create<Right, Left>(c => c.MappingMode = MappingMode.Copy);
			var left = copy.Map(new Right { Name = "r", Extra = 3, Other = 4 }, new Left());

			Assert.Equal("r", left.Name);
			Assert.Equal(3, left.Extra);
			Assert.Throws<InvalidOperationException>(() => Mapper.Create<Right, Left>(c => c.MappingMode = MappingMode.MapAllSourceProperties));
			// The deferred-sync services map each entity onto its stub this way.
			Mapper.Create<Lameness, LamenessSyncStub>(c => c.MappingMode = MappingMode.MapAllSourceProperties);
			Mapper.Create<ProcedureHistory, ProcedureHistorySyncStub>(c => c.MappingMode = MappingMode.MapAllSourceProperties);
			Mapper.Create<ProcedurePending, ProcedurePendingSyncStub>(c => c.MappingMode = MappingMode.MapAllSourceProperties);
		}
	}
}
