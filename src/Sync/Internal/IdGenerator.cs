using System.Threading;

using SQLite;

using AldeTro;
using Talroto.Collections.Tables;

namespace AldeTro.Sync.Internal
{
    /// <summary>
    /// Provides a mechanism for generating a new unused ID for an entry
    /// of type TEntity.
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    internal abstract class IdGenerator<TEntity>
    {

        /// <summary>
        /// Note: Don't use this(!) - use it for confidently generating
        /// id's based off values modified elsewhere.  If you are certain you are the only
        /// component modifying "LastPkValue", it is correct to use the methods.
        /// 
        /// However, if you are generating ID's for multiple tables outside 
        /// of the control of the id-generator, you should keep track of the 
        /// changes a change may have and assign the lock only in the context
        /// of making all required changes in a single operation.
        /// 
        /// It's all an annoying by-product of how its PK scheme is defined.
        /// </summary>
        private readonly object Lock = new object();

        /// <summary>
        /// The last primary key that was encountered/used.
        /// -1 indicates no pk was found.
        /// </summary>
        private int LastPkValue = -1;

        /// <summary>
        /// Returns the maximum id found in the given context for the defined
        /// column; returns 0 if none.
        /// </summary>
        protected abstract int GetMaxTalrotoSqlID();


        /// <summary>
        /// Returns the next primary key that should be used for a new entry
        /// inserted into the database table represented by TEntity.
        /// </summary>
        public int NextID()
        {
            /// Regenerate the LastPkValue, if it is undefined.

            if (LastPkValue == -1)
            {

                // Double-checked locking keeps two threads from both querying the database and
                // resetting LastPkValue.
                lock (Lock)
                {

                    /// Don't assume there was no one else waiting on the lock that may have also
                    /// acquired the lock and assumed the pk value is valid.

                    if (LastPkValue == -1)
                    {
                        // Returns 0 when no local-range rows exist.
                        var maxTalrotoSqlId = GetMaxTalrotoSqlID();
                        // With an empty table the sequence starts just past ParmsLocalMin. For
                        // example, with a minimum of 1000000 the first ID is 1000001. Nothing
                        // checks ParmsLocalMax once the range is used up.
                        LastPkValue = maxTalrotoSqlId == 0 ? App.Config.ParmsLocalMin : maxTalrotoSqlId;
                    }
                }
            }

            /// Return the next sequence value.

            return Interlocked.Increment(ref LastPkValue);
        }
    }
}
