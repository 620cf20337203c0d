/*
 * Base for builders that hold the shared data source and turn their settings into one collection
 * filter for an entity type.
 */
using Talroto.Linq;
using AldeTro.Data;

namespace AldeTro.Models.Filters
{
    public abstract class EntityFilterBuilder<TEntity>
    {
        public AldeTroData Data { get; }

        protected EntityFilterBuilder(AldeTroData data)
        {
            Data = data;
        }

        public abstract ICollectionFilter<TEntity> Build();
    }
}
