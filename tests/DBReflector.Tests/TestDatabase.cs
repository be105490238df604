using System.IO;
using Evdanix.Common.DBReflector.DataAccess;
using SqlServerStandIn;

namespace DBReflector.Tests
{
    /// <summary>
    /// Starts a SQL Server stand-in of its own on a free port and runs the given statements into it
    /// through the library's DataManager
    /// </summary>
    public static class TestDatabase
    {
        public static string Schema => File.ReadAllText("DBReflectorDropDBObject.sql");

        public static string Start(params string[] statements)
        {
            // Port 0 lets the server pick a free port, which is then read back from Port.
            var server = new TdsServer(0);
            server.Start();
            string connectionString = "Server=127.0.0.1," + server.Port + ";Database=Test;User Id=sa;Password=any";
            var data = new DataManager(connectionString);
            // Statements run in the order given, so the schema must come before anything that
            // depends on it.
            foreach (string sql in statements)
            {
                data.ExectueNonQuery(sql);
            }
            return connectionString;
        }
    }
}
