/*
 * Makes sure a pending procedure exists in the local store: when no local row has the given ID, it
 * is fetched from the web API, cloned and inserted.
 */
using System.Linq;

namespace AldeTro.Models.Procedures
{
    public static class ProcedurePendingService
    {
        /// <summary>
        /// Captured once at type initialization; later config changes are not seen.
        /// </summary>
        public static string UserID = App.Data.Config.UserID;
        public static string Password = App.Data.Config.Password;
        public static string ClientVersion = App.ClientVersion;

        public static void CheckAndSyncData(int? procedurePendingID)
        {
            if (!procedurePendingID.HasValue || procedurePendingID == 0) return;
            if (!App.Data.TalrotoSql.ProceduresPending.Any(pp => pp.ProcedurePendingID == procedurePendingID))
            {
                var rg = App.Data.WebApi.GetProceduresPendingByID(UserID, Password, procedurePendingID.Value, ClientVersion);
                var newRg = Talroto.TypeMapping.Clone(rg);
                App.Data.TalrotoSql.ProceduresPending.Insert(newRg);
            }
        }
    }
}
