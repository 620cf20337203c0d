/*
 * Defines a named and titled view over entities: it tests which entities belong, builds list items
 * for them, and offers ordering options bound to the same entity and template types.
 */
using System.Collections.Generic;
using System.Threading;

namespace AldeTro.UI.ViewBy
{

	public interface IViewBy<TEntity, TOrderBy, TListItemTemplate>
		where TOrderBy : OrderBy<TEntity, TListItemTemplate>
		where TListItemTemplate : ListItemTemplate<TEntity>
	{

		string Alias { get; }
		string Title { get; }
		bool TestEntity(TEntity entity);
		TListItemTemplate CreateScrollListItem(TEntity entity);
		/// <summary>
		/// The cancellation token and integer progress reporter let a long build be stopped and
		/// report how far it has got.
		/// </summary>
		IEnumerable<TListItemTemplate> GetAllScrollListItems(CancellationToken cancellationToken, System.IProgress<int> progress);
		TOrderBy[] OrderByOptions { get; }

	}
}
