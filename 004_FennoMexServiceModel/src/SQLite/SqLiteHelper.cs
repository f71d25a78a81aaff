/*
 * Supplies a per-type result map for table creation and an SQLite connection whose Lock method
 * serializes callers on one private monitor. Wrap work in using (conn.Lock()) so the monitor is
 * released on Dispose.
 */
using System;
using System.Collections.Generic;
using FennoMex.ServiceModel.Operations;

namespace SQLite
{
    public class CreateTablesResult
    {
        public Dictionary<Type, int> Results { get; private set; }
        /// <summary>
        /// The internal constructor means only this assembly creates instances.
        /// </summary>
        internal CreateTablesResult() { Results = new Dictionary<Type, int>(); }
    }

    /// <summary>
    /// SQLite connection with threading lock support.
    /// </summary>
    class SQLiteConnectionWithLock : SQLiteConnection
    {
        readonly object _lockPoint = new object();

        public SQLiteConnectionWithLock(SQLiteConnectionString connectionString, SQLiteOpenFlags openFlags)
            : base(connectionString.DatabasePath, openFlags, connectionString.StoreDateTimeAsTicks)
        { }

        public IDisposable Lock()
        {
            return new LockWrapper(_lockPoint);
        }

        private class LockWrapper : IDisposable
        {
            object _lockPoint;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint;
                System.Threading.Monitor.Enter(_lockPoint);
            }

            /// <summary>
            /// Must run exactly once, on the thread that took the lock, because Monitor.Exit throws
            /// on any other thread.
            /// </summary>
            public void Dispose()
            {
                System.Threading.Monitor.Exit(_lockPoint);
            }
        }
    }
}
