// Replacement for Zenrolor.Basic.DataSourceFactory, the runtime's plant database connections:
// the connection string of each MCDbType comes from the environment variable ZENROLOR_DB_<type>.
using System;
using Zenrolor.Codd.Session;

namespace Zenrolor.Basic
{
    public class DataSourceFactory
    {
        public enum MCDbType
        {
            Localhost,
            Conn_TmpData
        }

        public static readonly DataSourceFactory Instance = new DataSourceFactory();

        public DbHelper GetDbHelper(MCDbType dbType)
        {
            string connectionString = Environment.GetEnvironmentVariable("ZENROLOR_DB_" + dbType);
            if (string.IsNullOrEmpty(connectionString))
                return null;
            return new DbHelper(connectionString);
        }
    }
}
