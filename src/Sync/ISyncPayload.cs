/*
 * Carries a batch of entities as a settable array for synchronisation.
 */
namespace AldeTro.Sync
{
    public interface ISyncPayload<TEntity>
    {
        TEntity[] Entities { get; set; }
    }

}
