/*
 * Gives a syncable entity both an integer primary key and a settable GUID identity.
 */
using System;

namespace AldeTro.Sync
{
    public interface ISyncEntity
    {
        int PrimaryKey { get; set; }
        Guid EntityGuid { get; set; }
    }
}
