using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using Talroto.Collections.Generic;
using Talroto.Collections.Tables;
using Talroto.Linq.Expressions;
using Xunit;

namespace AldeTro.Tests.TalrotoLibrary
{
	public class TableTests
	{
		public class Row
		{
			[PrimaryKey]
			public int ID { get; set; }
			public string Name { get; set; }
		}

		sealed class RowTable : KeyedTableBase<int, Row>
		{
			public RowTable() : base(r => r.ID) { }

			public ICollection<Row> Memory => Entities;
		}

		[Fact]
		public void RowsAreAddedReplacedAndFoundByKey()
		{
			var table = new RowTable();
			table.Insert(new Row { ID = 1, Name = "a" });
			table.Insert(new Row { ID = 2, Name = "b" });
			var replacement = new Row { ID = 1, Name = "c" };

			table.Update(replacement);
			table.Delete(new Row { ID = 2 });

			Assert.Same(replacement, table.Find(1));
			Assert.Null(table.Find(2));
			Assert.False(table.TryFind(2, out _));
			Assert.Equal(new[] { "c" }, table.Select(r => r.Name));
			Assert.Throws<ArgumentException>(() => table.Insert(new Row { ID = 1 }));
			Assert.Throws<KeyNotFoundException>(() => table.Update(new Row { ID = 3 }));
		}

		[Fact]
		public async Task FillingFromWorkerThreadsWhileReadingIsSafe()
		{
			var table = new RowTable();
			var reads = Task.Run(() =>
			{
				for (int i = 0; i < 200; i++)
					table.Count(r => r.Name != null);
			});

			Parallel.For(0, 2000, i => table.Memory.Add(new Row { ID = i, Name = "n" }));
			await reads;

			Assert.Equal(2000, table.Count);
			Assert.Equal(2000, table.Select(r => r.ID).Distinct().Count());
			Assert.NotNull(table.Find(1999));
		}

		[Fact]
		public void KeyedCollectionKeepsOneItemPerKeyInOrder()
		{
			var items = new KeyedCollection<string, Row>(new[] { new Row { ID = 2, Name = "x" }, new Row { ID = 1, Name = "y" } }, r => r.Name);

			Assert.Throws<ArgumentException>(() => items.Add(new Row { Name = "x" }));
			Assert.False(items.Remove(new Row { Name = "x" }));
			Assert.True(items.TryGetItem("y", out var y) && items.Remove(y));
			Assert.Equal(new[] { 2 }, items.Select(r => r.ID));
		}

		[Fact]
		public void NegatedPredicateTranslatesForSQLite()
		{
			using (var db = new SQLiteConnection(":memory:"))
			{
				db.CreateTable<Row>();
				db.InsertAll(new[] { new Row { ID = 1, Name = "a" }, new Row { ID = 2, Name = "b" } });
				Expression<Func<Row, bool>> isA = r => r.Name == "a";

				Assert.Equal(new[] { 2 }, db.Table<Row>().Where(isA.Not()).Select(r => r.ID).ToArray());
			}
		}
	}
}
