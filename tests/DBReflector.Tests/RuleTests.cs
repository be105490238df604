/*
 * Checks with xUnit the rules the reflector library keeps, each test against a fresh database. It
 * covers how each create option decides whether an existing procedure is replaced, and what
 * lookups of missing or empty-named objects return or throw. It also covers which object types are
 * refused and which objects the creator rejects. Each test calls TestDatabase.Start with the SQL
 * it needs, then works through a DBReflectorDataManager or DBObjectCreator on the returned
 * connection string. Failures are checked as ApplicationException by a fragment of their message.
 */
using System;
using Evdanix.Common.DBReflector;
using Evdanix.Common.DBReflector.DataAccess;
using Xunit;

namespace DBReflector.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// An object type the creator has no case for, used only to reach its unrecognized-type
        /// error.
        /// </summary>
        class OtherObject : AbstractDBObject
        {
            public override DBObjectType Type => DBObjectType.Other;
        }

        /// <summary>
        /// days shifts the incoming object's time against the procedure already stored: 1 makes it
        /// a day newer, -1 a day older. By these cases, CreateNewer replaces only the newer one and
        /// CreateAlways replaces even an older one. CreateNonExisting, NeverCreate and Undefined
        /// leave an existing procedure as it is.
        /// </summary>
        [Theory]
        [InlineData(DBCreateOptions.CreateNonExisting, 1, false)]
        [InlineData(DBCreateOptions.CreateNewer, -1, false)]
        [InlineData(DBCreateOptions.CreateNewer, 1, true)]
        [InlineData(DBCreateOptions.CreateAlways, -1, true)]
        [InlineData(DBCreateOptions.NeverCreate, 1, false)]
        [InlineData(DBCreateOptions.Undefined, 1, false)]
        public void CreateOptionsDecideWhetherAProcedureThatIsThereIsReplaced(DBCreateOptions options, int days, bool replaced)
        {
            string connectionString = TestDatabase.Start(TestDatabase.Schema, JobTests.GetNames);
            var data = new DBReflectorDataManager(connectionString);
            // The shifted time is passed as both dates of the object built below.
            DateTime altered = data.BuildDBObjectFromDataBase(DBObjectType.Procedure, "GetNames").LastAltered.AddDays(days);
            string definition = "CREATE PROCEDURE GetNames AS SELECT TABLE_NAME as [Name] FROM INFORMATION_SCHEMA.TABLES";

            new DBObjectCreator(connectionString).CreateDBObject(
                DBObjectFactory.BuildDBObject("Procedure", "GetNames", altered, altered, definition), options);

            // The stored definition shows the outcome: the new text if replaced, otherwise the one
            // the database started with.
            Assert.Equal(replaced ? definition : JobTests.GetNames, data.GetStoredProcDefinition("GetNames"));
        }

        [Fact]
        public void MissingObjectsComeBackEmpty()
        {
            string connectionString = TestDatabase.Start();
            var data = new DBReflectorDataManager(connectionString);

            Assert.Null(data.BuildDBObjectFromDataBase(DBObjectType.Procedure, "Nope"));
            Assert.False(data.DoesObjectExistInDB("Procedure", "Nope"));
            // An unknown name gives Id -1 rather than an error.
            Assert.Equal(-1, new StoredProcedure(data) { Name = "Nope" }.Id);
            // A table with an unknown name is still built, just with no columns.
            Assert.Equal(0, ((ITable)DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Table, "Nope")).Columns.Count);
        }

        [Fact]
        public void EmptyNamesAreRefusedOrGiveNothing()
        {
            string connectionString = TestDatabase.Start(TestDatabase.Schema);
            var data = new DBReflectorDataManager(connectionString);
            // A name of one space counts as no name for the creator, as the check below expects.
            IDBObject unnamed = DBObjectFactory.BuildDBObject("Procedure", " ", "CREATE PROCEDURE X AS SELECT 1");

            Assert.Contains("name of the table is empty", Assert.Throws<ApplicationException>(() => new Table("", data).Columns).Message);
            Assert.Contains("empty name", Assert.Throws<ApplicationException>(() => new StoredProcedure(data) { Name = "" }.Id).Message);
            Assert.Contains("doesn't have a name", Assert.Throws<ApplicationException>(
                () => new DBObjectCreator(connectionString).CreateDBObject(unnamed, DBCreateOptions.CreateAlways)).Message);
            // Reading by an empty name does not throw; it gives an empty definition and no object,
            // unlike Columns and Id above.
            Assert.Equal("", data.GetStoredProcDefinition(""));
            Assert.Null(data.BuildDBObjectFromDataBase(DBObjectType.Procedure, ""));
        }

        [Fact]
        public void TypesNotSupportedYetAreRefused()
        {
            string connectionString = TestDatabase.Start();
            var data = new DBReflectorDataManager(connectionString);

            Assert.Contains("not supported yet", Assert.Throws<ApplicationException>(() => data.GetAllForType(DBObjectType.Table)).Message);
            Assert.Contains("not supported yet", Assert.Throws<ApplicationException>(() => data.BuildDBObjectFromDataBase(DBObjectType.View, "V")).Message);
            // The factory's wording for this type differs from the data manager's.
            Assert.Contains("not implemented yet", Assert.Throws<ApplicationException>(() => DBObjectFactory.BuildDBObject(connectionString, DBObjectType.Function, "F")).Message);
            Assert.Contains("not supported yet", Assert.Throws<ApplicationException>(() => DBObjectFactory.BuildDBObject(DBObjectType.Table, "T", "CREATE TABLE T (A int)")).Message);
        }

        [Fact]
        public void CreatorRefusesObjectsItCannotCreate()
        {
            string connectionString = TestDatabase.Start(TestDatabase.Schema);
            var creator = new DBObjectCreator(connectionString);

            Assert.Contains("no definition", Assert.Throws<ApplicationException>(
                () => creator.CreateDBObject(new StoredProcedure { Name = "P" }, DBCreateOptions.CreateAlways)).Message);
            Assert.Contains("Unrecognized type", Assert.Throws<ApplicationException>(
                () => creator.CreateDBObject(new OtherObject { Name = "O", Definition = "CREATE PROCEDURE O AS SELECT 1" }, DBCreateOptions.CreateAlways)).Message);
            // The refused create must leave no procedure named P behind.
            Assert.False(new DBReflectorDataManager(connectionString).DoesObjectExistInDB(DBObjectType.Procedure, "P"));
        }
    }
}
