using System;
using System.Collections;
using System.Data;
using System.Linq;
using Evdanix.Common.DBReflector;
using Evdanix.Common.DBReflector.DataAccess;
using Xunit;

namespace DBReflector.Tests
{
    /// <summary>
    /// One test a job of the library, called as a caller would call it, against the SQL Server stand-in
    /// </summary>
    public class JobTests
    {
        public const string GetNames = "CREATE PROCEDURE GetNames AS SELECT TABLE_NAME as [TableName] FROM INFORMATION_SCHEMA.TABLES";
        /// <summary>
        /// The three columns cover the cases ReadsTableColumns checks. Id is an int primary key, so
        /// it is not nullable. Name is nvarchar(100) NOT NULL, reported with length 100. Notes is
        /// nvarchar(max) NULL, reported as nullable with length -1.
        /// </summary>
        const string Customer = "CREATE TABLE Customer (Id int NOT NULL PRIMARY KEY, Name nvarchar(100) NOT NULL, Notes nvarchar(max) NULL)";

        /// <summary>
        /// Builds a procedure from a name and text with no connection. Tests rely on two such
        /// objects with the same name being equal, and on their Id being 0.
        /// </summary>
        public static IDBObject Offline(string name)
        {
            return DBObjectFactory.BuildDBObject("Procedure", name, "CREATE PROCEDURE " + name + " AS SELECT 1");
        }

        [Fact]
        public void ListsStoredProcedures()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            var data = new DBReflectorDataManager(TestDatabase.Start(GetNames, "CREATE PROCEDURE [dbo].[Other] AS SELECT 1",
                "CREATE FUNCTION Twice (@n int) RETURNS int AS BEGIN RETURN @n * 2 END"));

            IDBObject[] procedures = data.GetAllStoredProcedures().Cast<IDBObject>().OrderBy(p => p.Name).ToArray();

            Assert.Equal(new[] { "GetNames", "Other" }, procedures.Select(p => p.Name));
            Assert.True(procedures[0].Id > 0 && procedures[0].Id != procedures[1].Id);
            Assert.InRange(procedures[1].Created, before, DateTime.Now);
            Assert.InRange(procedures[1].LastAltered, before, DateTime.Now);
            // Counting by type must also leave out the function: two procedures, not three.
            Assert.Equal(2, data.GetAllForType(DBObjectType.Procedure).Count);
        }

        [Fact]
        public void ListsTableNamesSorted()
        {
            var data = new DBReflectorDataManager(TestDatabase.Start("CREATE TABLE Zeta (A int)", "CREATE TABLE alpha (B int)"));

            // This order holds only if names are compared without regard to case. By ordinal
            // order, "Zeta" would come first, because 'Z' sorts before 'a'.
            Assert.Equal(new[] { "alpha", "Zeta" }, data.GetAllTableNames().Cast<string>());
        }

        [Fact]
        public void LoadsOneProcedure()
        {
            string connectionString = TestDatabase.Start(GetNames);
            DateTime old = new DateTime(2000, 1, 1);

            IDBObject loaded = new DBReflectorDataManager(connectionString).BuildDBObjectFromDataBase(DBObjectType.Procedure, "GetNames");
            IDBObject built = DBObjectFactory.BuildDBObject(connectionString, "Procedure", "GetNames", old, old);

            Assert.Equal(("GetNames", GetNames), (loaded.Name, loaded.Definition));
            Assert.Equal(GetNames, built.Definition);
            // The dates passed to the factory are 2000-01-01, so later dates show that it replaced
            // them with the server's when given a connection string.
            Assert.True(built.Created > old && built.LastAltered > old);
        }

        [Fact]
        public void ReadsWholeDefinitionOverSeveralRows()
        {
            string definition = GetNames + "\n-- " + new string('x', 9000) + "\n-- end";
            var data = new DBReflectorDataManager(TestDatabase.Start(definition));

            // A StoredProcedure given only its Name is expected to fetch its whole Definition
            // through the data manager, the same text as the direct call.
            Assert.Equal(definition, new StoredProcedure(data) { Name = "GetNames" }.Definition);
            Assert.Equal(definition, data.GetStoredProcDefinition("GetNames"));
        }

        [Fact]
        public void FindsIdsAndExistence()
        {
            string connectionString = TestDatabase.Start("CREATE TABLE T (A int)", GetNames);
            var data = new DBReflectorDataManager(connectionString);

            IDBObject procedure = DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Procedure, "GetNames");
            IDBObject table = DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Table, "T");

            // The factory must give the procedure the same id as the full listing does.
            Assert.Equal(((IDBObject)data.GetAllStoredProcedures()[0]).Id, procedure.Id);
            Assert.True(table.Id > 0 && table.Id != procedure.Id);
            Assert.True(data.DoesObjectExistInDB("Procedure", "GetNames"));
            // An object built offline has no server to give it an id, and the test expects 0.
            Assert.Equal(0, Offline("A").Id);
        }

        [Fact]
        public void ReadsDatesOfProceduresAndTables()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            string connectionString = TestDatabase.Start(Customer, "CREATE TABLE T (A int)", GetNames);

            IDBObject procedure = new StoredProcedure(new DBReflectorDataManager(connectionString)) { Name = "GetNames" };
            IDBObject table = DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Table, "Customer");
            // Two tables exist here, so the single row asserted below shows that the lookup is
            // filtered by @tableName.
            DataSet info = new DataManager(connectionString).GetDataSet(SqlConsts.Procedure_DBReflectorGetTableInfo, "TableInfo", new Hashtable { { "@tableName", "Customer" } });

            Assert.InRange(procedure.Created, before, DateTime.Now);
            Assert.InRange(procedure.LastAltered, before, DateTime.Now);
            Assert.InRange(table.Created, before, DateTime.Now);
            Assert.InRange(table.LastAltered, before, DateTime.Now);
            Assert.Equal("Customer", info.Tables[0].Rows.Cast<DataRow>().Single()["Name"]);
        }

        [Fact]
        public void ReadsTableColumns()
        {
            var table = (ITable)DBObjectFactory.BuildDBObject(TestDatabase.Start(Customer), DBObjectType.Table, "Customer");

            IColumn id = table.Columns[0];
            // Both lookups differ from the stored names only in case, so FindColumn is expected to
            // ignore case.
            IColumn name = table.FindColumn("NAME");
            IColumn notes = table.FindColumn("notes");

            Assert.Equal(3, table.Columns.Count);
            Assert.Equal(("Id", "Customer", 1, true, false, "int"), (id.Name, id.TableName, id.OrdinalPosition, id.IsPrimaryKey, id.IsNullable, id.DataType));
            Assert.Equal(("Name", 2, false, false, "nvarchar", 100), (name.Name, name.OrdinalPosition, name.IsPrimaryKey, name.IsNullable, name.DataType, name.CharacterMaxLength));
            // Notes was declared nvarchar(max), which the catalog reports as a length of -1.
            Assert.Equal((3, true, -1), (notes.OrdinalPosition, notes.IsNullable, notes.CharacterMaxLength));
            Assert.Null(table.FindColumn("Missing"));
        }

        [Fact]
        public void BuildsProcedureOffline()
        {
            DateTime created = new DateTime(2020, 1, 2);

            // The type is given in lower case and the text with spaces around it; the object is
            // expected to have the type parsed and the text trimmed.
            IDBObject procedure = DBObjectFactory.BuildDBObject("procedure", "P", created, created.AddDays(1), "  CREATE PROCEDURE P AS SELECT 1 ");

            Assert.Equal(DBObjectType.Procedure, procedure.Type);
            Assert.Equal(("CREATE PROCEDURE P AS SELECT 1", created, created.AddDays(1)), (procedure.Definition, procedure.Created, procedure.LastAltered));
            // Without dates, the factory is expected to set LastAltered to a year-1790 value.
            Assert.Equal(1790, DBObjectFactory.BuildDBObject(DBObjectType.Procedure, "P", "x").LastAltered.Year);
            foreach (DBObjectType type in Enum.GetValues(typeof(DBObjectType)))
            {
                Assert.Equal(type, DBObjectTypeHelper.GetType(DBObjectTypeHelper.GetString(type)));
                // The leading space and the upper case check that GetType trims and ignores case
                // when reading descriptions.
                Assert.Equal(type, DBObjectTypeHelper.GetType(" " + DBObjectTypeHelper.GetDescription(type).ToUpper()));
            }
            Assert.Equal(DBObjectType.Other, DBObjectTypeHelper.GetType(null));
        }

        [Fact]
        public void DeploysProcedures()
        {
            string connectionString = TestDatabase.Start(TestDatabase.Schema);
            var creator = new DBObjectCreator(connectionString);
            var requests = new DBObjectCreateCollection();
            // A request in a DBObjectCreateCollection carries its own option, unlike the two calls
            // below, which pass one option for the call.
            requests.Add(new DBObjectCreate(Offline("Third"), DBCreateOptions.CreateNewer));

            // GetNames does not exist yet, so CreateNonExisting has to create it.
            creator.CreateDBObject(DBObjectFactory.BuildDBObject("Procedure", "GetNames", GetNames), DBCreateOptions.CreateNonExisting);
            creator.CreateDBObjects(new ArrayList { Offline("Second") }, DBCreateOptions.CreateAlways);
            creator.CreateDBObjects(requests);
            IDBObject broken = DBObjectFactory.BuildDBObject("Procedure", "GetNames", "CREATE PROCEDUR GetNames AS SELECT 1");
            Assert.ThrowsAny<System.Data.Common.DbException>(() => creator.CreateDBObject(broken, DBCreateOptions.CreateAlways));

            var data = new DBReflectorDataManager(connectionString);
            // GetNames still has its first definition, so the failed CreateAlways must not have
            // removed or changed it.
            Assert.Equal(GetNames, data.GetStoredProcDefinition("GetNames"));
            Assert.True(data.DoesObjectExistInDB(DBObjectType.Procedure, "Second"));
            Assert.True(data.DoesObjectExistInDB(DBObjectType.Procedure, "Third"));
        }

        [Fact]
        public void NamesCreateOptions()
        {
            foreach (DBCreateOptions option in Enum.GetValues(typeof(DBCreateOptions)))
            {
                // The round trip goes through lower case, so GetType must ignore case.
                Assert.Equal(option, DBCreateOptionsHelper.GetType(DBCreateOptionsHelper.GetString(option).ToLower()));
            }
            Assert.Equal(DBCreateOptions.CreateNonExisting, DBCreateOptionsHelper.GetType("Create non-existing"));
            Assert.Equal(DBCreateOptions.CreateNewer, DBCreateOptionsHelper.GetType("Create newer only"));
            Assert.Equal(DBCreateOptions.CreateAlways, DBCreateOptionsHelper.GetType("CREATE ALWAYS"));
            Assert.Equal(DBCreateOptions.NeverCreate, DBCreateOptionsHelper.GetType("Never create"));
            // Text that names no option gives Undefined rather than throwing.
            Assert.Equal(DBCreateOptions.Undefined, DBCreateOptionsHelper.GetType("sometimes"));
            Assert.Equal("Create newer only", DBCreateOptionsHelper.GetDescription(DBCreateOptions.CreateNewer));
            Assert.Equal("Undefined", DBCreateOptionsHelper.GetDescription(DBCreateOptions.Undefined));
        }

        [Fact]
        public void KeepsCollections()
        {
            IDBObject b = Offline("B"), newA = Offline("A");
            var objects = new DBObjectCollection();
            objects.Add(Offline("A"));
            // Adding an object equal to one already held is skipped, and the test expects -1 in
            // place of an index.
            int skipped = objects.Add(Offline("A"));
            // The second argument makes the add replace the equal object already held, so newA
            // takes its place and the count stays 1.
            objects.Add(newA, true);
            var others = new DBObjectCollection();
            others.Add(b);
            others.Add(Offline("A"));

            // The merge keeps the first collection's A and drops the equal A from others, giving
            // newA then b.
            DBObjectCollection merged = DBObjectCollection.Merge(objects, others);
            DBObjectCreateCollection requests = DBObjectCreateCollection.ConvertCollection(merged);
            // A new object built the same way is found, at index 1, so lookup goes by equality and
            // not by reference.
            int indexOfB = requests.IndexOf(Offline("B"));
            requests.Remove(Offline("A"));

            Assert.Equal(-1, skipped);
            Assert.Same(newA, objects[0]);
            Assert.Equal(1, objects.Count);
            Assert.Equal(new[] { newA, b }, merged.Cast<IDBObject>());
            Assert.Equal(1, indexOfB);
            Assert.Equal(1, requests.Count);
            // DBObjectCreate equality includes the option, so this shows that ConvertCollection
            // without an option gives CreateNonExisting.
            Assert.True(requests.Contains(new DBObjectCreate(Offline("B"), DBCreateOptions.CreateNonExisting)));
            Assert.Equal(DBCreateOptions.CreateAlways, DBObjectCreateCollection.ConvertCollection(merged, DBCreateOptions.CreateAlways)[1].CreateOptions);
            // An empty request held in the collection must not make IndexOf fail; b is simply not
            // found.
            Assert.Equal(-1, new DBObjectCreateCollection { new DBObjectCreate() }.IndexOf(b));
        }

        [Fact]
        public void ComparesObjects()
        {
            IDBObject described = Offline("A");
            described.Description = "first";

            Assert.Equal(Offline("A"), Offline("A"));
            Assert.Equal(Offline("A").GetHashCode(), Offline("A").GetHashCode());
            Assert.NotEqual(Offline("A"), Offline("B"));
            // The two differ only in Description, which the test expects equality to take into
            // account.
            Assert.NotEqual(Offline("A"), described);
            Assert.Equal(new DBObjectCreate(Offline("A"), DBCreateOptions.CreateAlways), new DBObjectCreate(Offline("A"), DBCreateOptions.CreateAlways));
            Assert.Equal(new DBObjectCreate(Offline("A"), DBCreateOptions.CreateAlways).GetHashCode(), new DBObjectCreate(Offline("A"), DBCreateOptions.CreateAlways).GetHashCode());
            // Same object, different option: not equal.
            Assert.NotEqual(new DBObjectCreate(Offline("A"), DBCreateOptions.CreateAlways), new DBObjectCreate(Offline("A"), DBCreateOptions.NeverCreate));
            Assert.Equal(new DBObjectCreate(), new DBObjectCreate());
            Assert.Equal(new DBObjectCreate().GetHashCode(), new DBObjectCreate().GetHashCode());
        }

        [Fact]
        public void RecordsDependencies()
        {
            IDBObject procedure = Offline("A"), b = Offline("B"), c = Offline("C");

            procedure.AddDependsOn(b);
            procedure.AddDependsOn(c);
            // Removing b leaves only c.
            procedure.RemoveDependsOn(b);

            Assert.Equal(new[] { c }, procedure.DependsOn.Cast<IDBObject>());
        }

        [Fact]
        public void RunsSqlThroughDataManager()
        {
            var data = new DataManager(TestDatabase.Start());

            // Starts from an empty database, since Start is given no scripts.
            data.ExectueNonQuery(Customer);
            // The body of MakeOrders is itself a CREATE TABLE, so calling the procedure creates
            // the Orders table.
            data.ExectueNonQuery("CREATE PROCEDURE MakeOrders AS CREATE TABLE Orders (Id int)");
            data.ExectueNonQuery("CREATE PROCEDURE TableOf @name nvarchar(128) AS SELECT TABLE_NAME as [TableName] FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@name");
            data.ExecuteNonQueryProc("MakeOrders", null);
            DataSet columns = data.GetDataSet("SELECT COLUMN_NAME as [ColumnName] FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@name", "Columns", new Hashtable { { "@name", "Customer" } });

            Assert.Equal("Orders", data.ExecuteScalerProc("TableOf", new Hashtable { { "@name", "Orders" } }));
            Assert.Equal("Columns", columns.DataSetName);
            Assert.Equal(new[] { "Id", "Name", "Notes" }, columns.Tables["Columns"].Rows.Cast<DataRow>().Select(r => r["ColumnName"]));
        }
    }
}
