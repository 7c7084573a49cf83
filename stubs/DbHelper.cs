// Replacement for Zenrolor.Codd.Session.DbHelper, the runtime's database access: SQLite through Microsoft.Data.Sqlite.
using System;
using System.Data;
using ICSharpCode.Core;
using Microsoft.Data.Sqlite;

namespace Zenrolor.Codd.Session
{
    public class DbHelper
    {
        private string connectionString;

        public DbHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable GetDataTableBySql(string sql)
        {
            try
            {
                using (SqliteConnection connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = sql;
                    DataTable table = new DataTable();
                    using (SqliteDataReader reader = command.ExecuteReader())
                        table.Load(reader);
                    return table;
                }
            }
            catch (Exception ex)
            {
                LoggingService<DbHelper>.Error("查询数据库异常：" + sql, ex);
                return null;
            }
        }
    }
}
