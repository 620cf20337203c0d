// Talroto replacement, written from the app's calls to the maker's library: the table of entities.
using System.Collections.Generic;

namespace Talroto.Collections.Tables
{
	/// <summary>
	/// A store of entities that can be read as a collection, and inserted into and updated.
	/// </summary>
	public interface ITable<T> : IReadOnlyCollection<T>
	{
		/// <summary>
		/// Adds the entity.
		/// </summary>
		void Insert(T entity);

		/// <summary>
		/// Writes the entity back in place of its stored copy.
		/// </summary>
		void Update(T entity);
	}
}
