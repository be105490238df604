/*
 * Optionally deploys a stored procedure, then prints every stored procedure with its metadata and
 * every table with its columns. The deployment comes first, so the listing that follows shows the
 * database after the deployment step. A single connection string drives the creator, the data
 * manager and the per-table lookups.
 */
using System;
using System.IO;
using Evdanix.Common.DBReflector;
using Evdanix.Common.DBReflector.DataAccess;

namespace DBReflectorExample
{
    /// <summary>
    /// Lists the stored procedures and tables of a database; given a procedure, its definition file and a
    /// create option, deploys the procedure first.
    /// Usage: DBReflectorExample CONNECTION_STRING [PROCEDURE_NAME DEFINITION_FILE CREATE_OPTION]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // At least one argument is required; indexing an empty array throws.
            string connectionString = args[0];
            // With two or three arguments the deployment is silently skipped, and arguments past
            // the fourth are ignored.
            if (args.Length >= 4)
            {
                IDBObject procedure = DBObjectFactory.BuildDBObject("Procedure", args[1], File.ReadAllText(args[2]));
                new DBObjectCreator(connectionString).CreateDBObject(procedure, DBCreateOptionsHelper.GetType(args[3]));
            }

            DBReflectorDataManager data = new DBReflectorDataManager(connectionString);
            foreach (IDBObject procedure in data.GetAllStoredProcedures())
            {
                Console.WriteLine("Procedure {0}: id {1}, created {2}, last altered {3}",
                    procedure.Name, procedure.Id, procedure.Created, procedure.LastAltered);
            }
            foreach (string name in data.GetAllTableNames())
            {
                Console.WriteLine("Table {0}", name);
                // The explicit cast throws InvalidCastException if the built object does not
                // implement ITable.
                ITable table = (ITable)DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Table, name);
                foreach (IColumn column in table.Columns)
                {
                    Console.WriteLine("    {0} {1}, max length {2}, nullable {3}, primary key {4}",
                        column.Name, column.DataType, column.CharacterMaxLength, column.IsNullable, column.IsPrimaryKey);
                }
            }
        }
    }
}
