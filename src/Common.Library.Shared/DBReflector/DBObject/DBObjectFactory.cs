/*
 * Builds IDBObject instances from a type, given as a DBObjectType or as a string, plus a name.
 * Overloads that take a connection string give the object a DBReflectorDataManager and load it
 * from the database. Overloads that take a definition build a detached stored procedure from the
 * given text. Procedures work in both families, and tables only in the connection-string family;
 * any other type throws ApplicationException. Dates that are not supplied start as
 * SqlConsts.DEFAULT_DATE. It also turns one row of a column query into an IColumn.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Evdanix.Common.DBReflector.DataAccess;

namespace Evdanix.Common.DBReflector
{
    public class DBObjectFactory
    {

        /// <summary>
        /// The string goes through DBObjectTypeHelper.GetType, so an empty or unrecognised string
        /// becomes Other and the call then throws.
        /// </summary>
        public static IDBObject BuildDBObject(string connectionString, string typeStr, string name, DateTime created, DateTime lastAltered)
        {
            DBObjectType type = DBObjectTypeHelper.GetType(typeStr);
            return BuildDBObject(connectionString, type, name, created, lastAltered);
        }

        /// <summary>
        /// A procedure is refreshed from the database as it is built. A table is returned without a
        /// refresh; its columns load the first time Table.Columns is read.
        /// </summary>
        public static IDBObject BuildDBObject(string conectionString, DBObjectType type, string name,
            DateTime created, DateTime lastAltered)
        {
            switch (type)
            {
                case DBObjectType.Procedure:
                    return BuildStoredProcedure(conectionString, name, created, lastAltered);

                case DBObjectType.Function:
                    throw new ApplicationException("type: " + DBObjectTypeHelper.GetString(type) + " not implemented yet");
                case DBObjectType.Table:
                    return BuildTable(conectionString, name);

                case DBObjectType.View:
                    throw new ApplicationException("type: " + DBObjectTypeHelper.GetString(type) + " not implemented yet");
                case DBObjectType.Other:
                    throw new ApplicationException("type: " + DBObjectTypeHelper.GetString(type) + " not implemented yet");

                default:
                    throw new ApplicationException("Unrecognized DBObject type: " + DBObjectTypeHelper.GetString(type));
            }
        }

        public static IDBObject BuildDBObject(string connectionString, DBObjectType type, string name)
        {
            // Both dates start at the default date, and the RefreshFromDB call below is what loads
            // the database's values into the object.
            DateTime created = GetDefaultDateTime();
            DateTime altered = GetDefaultDateTime();

            IDBObject obj = BuildDBObject(connectionString, type, name, created, altered);
            obj.RefreshFromDB();
            return obj;
        }

        protected static IDBObject BuildStoredProcedure(string connectionString, string name, DateTime created, DateTime lastAltered)
        {
            // Each object gets its own DBReflectorDataManager, created from the connection string
            // passed in.
            DBReflectorDataManager data = new DBReflectorDataManager(connectionString);
            IDBObject proc = new StoredProcedure(data, name, created, lastAltered);
            proc.RefreshFromDB();
            return proc;
        }

        protected static ITable BuildTable(string connectionString, string name)
        {
            DBReflectorDataManager data = new DBReflectorDataManager(connectionString);
            ITable tab = new Table(name, data);
            return tab;
        }

        public static IDBObject BuildDBObject(string typeStr, string name, DateTime created,
            DateTime altered, string definition)
        {
            return BuildDBObject(DBObjectTypeHelper.GetType(typeStr), name, created, altered, definition);
        }

        /// <summary>
        /// Only Procedure is built here. Every other type, including Other through the default
        /// branch, throws ApplicationException.
        /// </summary>
        public static IDBObject BuildDBObject(DBObjectType type, string name, DateTime created,
            DateTime altered, string definition)
        {
            switch (type)
            {
                case DBObjectType.Procedure:
                    return BuildStoredProcedure(name, created, altered, definition);

                case DBObjectType.Function:
                    throw new ApplicationException("Creation of type: " + DBObjectTypeHelper.GetString(type) +
                        " not supported yet");
                case DBObjectType.Table:
                    throw new ApplicationException("Creation of type: " + DBObjectTypeHelper.GetString(type) +
                       " not supported yet");
                case DBObjectType.View:
                    throw new ApplicationException("Creation of type: " + DBObjectTypeHelper.GetString(type) +
                       " not supported yet");

                default:
                    throw new ApplicationException("Creation of type: " + DBObjectTypeHelper.GetString(type) +
                       " not supported yet");
            }
        }

        public static IDBObject BuildDBObject(string typeStr, string name, string definition)
        {
            DBObjectType type = DBObjectTypeHelper.GetType(typeStr);
            return BuildDBObject(type, name, definition);
        }

        public static IDBObject BuildDBObject(DBObjectType type, string name, string definition)
        {
            DateTime created = GetDefaultDateTime();
            DateTime altered = GetDefaultDateTime();
            return BuildDBObject(type, name, created, altered, definition);
        }

        protected static IDBObject BuildStoredProcedure(string name, DateTime created, DateTime altered, string definition)
        {
            // Built with the parameterless constructor and given no DBReflectorDataManager, so it
            // holds only the values assigned below.
            IDBObject obj = new StoredProcedure();

            obj.Name = name;
            obj.Created = created;
            obj.LastAltered = altered;
            obj.Definition = definition;

            return obj;
        }

        /// <summary>
        /// A null row throws. A row that is empty, or has no column name or table name, returns
        /// null instead of a column.
        /// </summary>
        internal static IColumn BuildColumnFromRow(DataRow row)
        {
            if (row == null)
            {
                string msg = String.Format("Trying to build a column from a row, but the row provided is null");
                throw new ApplicationException(msg);
            }

            if (DataHelper.IsNullOrEmpty(row) || DataHelper.IsNullOrEmptyObject(row[DBReflectorStrings.ColumnNameStr]) ||
                DataHelper.IsNullOrEmptyObject(row[DBReflectorStrings.TableNameStr]))
            {
                return null;
            }

            IColumn col = new Column();
            col.Name = row[DBReflectorStrings.ColumnNameStr].ToString();
            col.TableName = row[DBReflectorStrings.TableNameStr].ToString();

            // The ordinal position is optional. A missing, negative or unparsable value leaves
            // OrdinalPosition at whatever the new Column holds.
            if (!DataHelper.IsNullOrEmptyObject(row[DBReflectorStrings.OrdinalPositionStr]) &&
                row[DBReflectorStrings.OrdinalPositionStr] != null &&
                !row[DBReflectorStrings.OrdinalPositionStr].Equals(DBNull.Value))
            {
                try
                {
                    // For example, "3" sets the position to 3, "-1" is ignored, and "abc" throws
                    // inside the try and is swallowed.
                    int ordinalPos = int.Parse(row[DBReflectorStrings.OrdinalPositionStr].ToString());
                    if (ordinalPos >= 0)
                    {
                        col.OrdinalPosition = ordinalPos;
                    }
                }
                catch (Exception)
                {
                    //don't do anything its ok
                }
            }
            // These two fields are required. bool.Parse takes the 'True'/'False' text produced by
            // the table-column query in SqlConsts; an empty or DBNull value throws
            // FormatException.
            col.IsPrimaryKey = bool.Parse(row[DBReflectorStrings.IsPrimaryKeyStr].ToString());
            col.IsNullable = bool.Parse(row[DBReflectorStrings.IsNullableStr].ToString());
            if (row[DBReflectorStrings.CharacterMaxLenStr] != null &&
                row[DBReflectorStrings.CharacterMaxLenStr] != DBNull.Value)
            {
                // Any value that is not DBNull is unboxed straight to int, so the column must hold
                // an int.
                col.CharacterMaxLength = (int)row[DBReflectorStrings.CharacterMaxLenStr];
            }
            col.DataType = row[DBReflectorStrings.DataTypeStr].ToString();

            return col;
        }

        private static DateTime GetDefaultDateTime()
        {
            // "01/01/1790" has day and month both equal to 1, so it parses to the same date under
            // month-first and day-first cultures.
            return DateTime.Parse(SqlConsts.DEFAULT_DATE);
        }

        /// <summary>
        /// This object cannot be created since it is all about static methods
        /// </summary>
        private DBObjectFactory()
        {
            // Private and throwing, so no instance is ever made; every member is static.
            throw new ApplicationException("Trying to create DBObjectFactory");
        }
    }
}
