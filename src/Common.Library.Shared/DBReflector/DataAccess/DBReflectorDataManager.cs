using System;
using System.Collections.Specialized;
using Evdanix.Common.DBReflector.Collections;

namespace Evdanix.Common.DBReflector.DataAccess
{
    /// <summary>
    /// Reads catalog data from a SQL Server database for DBReflector. Most lookups that dispatch on
    /// DBObjectType support only stored procedures and throw ApplicationException for the rest.
    /// </summary>
    public class DBReflectorDataManager : DataManager, IDBObjetDataHelper
    {
        /// <summary>
        /// Name given to the DataSet of most queries here; PopulateColumns and the table branch of
        /// GetInfoDataSet pass their own.
        /// </summary>
        private static readonly string Default_DataSet_Name = "Results";
        public DBReflectorDataManager( string connectionString )
            : base( connectionString )
        {
        }

        #region IDBObjetDataHelper Members


        /// <summary>
        /// Returns a list of all objects of similar type passed in, #note the list will be empty in case this does not have any
        /// </summary>
        /// <param name="type">The type to find objects of</param>
        /// <returns>IList of IDBObj's</returns>
        public System.Collections.IList GetAllForType( DBObjectType type )
        {
            // Any type but Procedure throws instead of giving an empty list.
            if ( type == DBObjectType.Procedure )
                return this.GetAllStoredProcedures();

            throw new System.ApplicationException( "The type: " + DBObjectTypeHelper.GetString( type ) + " is not supported yet" );
        }


        /// <summary>
        /// Returns a list of all objects of this type in the database
        /// </summary>
        public System.Collections.IList GetAllStoredProcedures()
        {
            // The join to sysobjects supplies the Id column. BuildStoredProcFromRow reads
            // dr["Id"], and a DataRow throws ArgumentException for a column its table lacks.
            System.Data.DataSet dsResults = this.GetDataSet( @"
            SELECT
	            rout.ROUTINE_NAME	as [Name],
	            --ROUTINE_TYPE	as [Type],
	            CASE(rout.ROUTINE_TYPE)
		            WHEN 'FUNCTION'	THEN 'Function'
		            WHEN 'PROCEDURE' THEN 'Procedure'
		            ELSE 'Unknown'
	            END				as [Type],
	            rout.LAST_ALTERED	as [LastAltered],
	            rout.CREATED			as [Created],
	            obj.id			as [Id]
            FROM INFORMATION_SCHEMA.ROUTINES rout
            join sysobjects obj on obj.name=rout.ROUTINE_NAME
            WHERE rout.ROUTINE_TYPE='PROCEDURE'

            /*
            SELECT
	            ROUTINE_NAME	as [Name],
	            --ROUTINE_TYPE	as [Type],
	            CASE(ROUTINE_TYPE)
		            WHEN 'FUNCTION'	THEN 'Function'
		            WHEN 'PROCEDURE' THEN 'Procedure'
		            ELSE 'Unknown'
	            END				as [Type],
	            LAST_ALTERED	as [LastAltered],
	            CREATED			as [Created]
            FROM INFORMATION_SCHEMA.ROUTINES
            */
            ", 
                Default_DataSet_Name,
                null
                );
            // Never null: with no result table the list is empty.
            System.Collections.IList ret = new System.Collections.ArrayList();
            if ( dsResults != null && dsResults.Tables != null && dsResults.Tables.Count > 0 )
            {
                System.Data.DataTable table = dsResults.Tables[ 0 ];
                foreach ( System.Data.DataRow row in table.Rows )
                {
                    ret.Add( this.BuildStoredProcFromRow( row ) );
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a collection of the names of all table defined in this database
        /// </summary>
        public StringCollection GetAllTableNames()
        {
            System.Data.DataSet dsAllTables = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetAllTableNames,
             Default_DataSet_Name,
             null
            );
            StringCollection allTables = new StringCollection();
            if ( DataHelper.IsNullOrEmpty( dsAllTables ) || DataHelper.IsNullOrEmpty( dsAllTables.Tables[ 0 ] ) )
                return allTables;
            System.Data.DataTable table = dsAllTables.Tables[ 0 ];
            foreach ( System.Data.DataRow dr in table.Rows )
            {
                // Rows with a null or blank TableName are skipped, and names are kept trimmed, so
                // " Orders " is added as "Orders".
                if ( !DataHelper.IsNullOrEmpty( dr ) && !DataHelper.IsNullOrEmptyObject( dr[ DBReflectorStrings.TableNameStr ] )
                    && ( !dr[ DBReflectorStrings.TableNameStr ].ToString().Trim().Equals( string.Empty ) ))
                {
                    allTables.Add( dr[ DBReflectorStrings.TableNameStr ].ToString().Trim() );
                }
            }
            return allTables;
        }

        /// <summary>
        /// Returns a IDBObject derived on the passed type located on the db with name specified
        /// If this object cannot be found null will be returned
        /// </summary>
        /// <param name="type">The type of the object to get</param>
        /// <param name="name">The name of the object to get</param>
        /// <returns>IDBObject</returns>
        public IDBObject BuildDBObjectFromDataBase( DBObjectType type, string name )
        {
            // Only procedures are supported. A name that is null, empty or not found gives null
            // rather than an exception.
            if ( type == DBObjectType.Procedure )
                return this.GetProcedureFromDB( name );
            throw new System.ApplicationException( "The type: " + DBObjectTypeHelper.GetString( type ) + " is not supported yet" );
        }

        /// <summary>
        /// Returns true if the IDBObject passed in exists in the database, otherwise false is returned
        /// </summary>
        /// <param name="type">string object type</param>
        /// <param name="name">The name of the object</param>
        public bool DoesObjectExistInDB( string type, string name )
        {
            DBObjectType objType = DBObjectTypeHelper.GetType( type );
            return this.DoesObjectExistInDB( objType, name );
        }

        /// <summary>
        /// Returns true if the IDBObject passed exists in the database, otherwise false is returned
        /// </summary>
        public bool DoesObjectExistInDB( DBObjectType type, string name )
        {
            // Starts at -1, the value FindObjectId gives when nothing matches, so a missing object
            // reads as absent. An id of 0 would also count as absent.
            int id = -1;
            switch (type)
            {
                case DBObjectType.Procedure:
                    id = this.FindProcedureId( name );
                    break;
                case DBObjectType.Function:
                    // Function, Table and View throw here although GetId can look them up.
                    throw new System.ApplicationException( "Trying to find id for unsupported type: " + DBObjectTypeHelper.GetString( type ) );
                case DBObjectType.Table:
                    throw new System.ApplicationException("Trying to find id for unsupported type: " + DBObjectTypeHelper.GetString(type));
                case DBObjectType.View:
                    throw new System.ApplicationException("Trying to find id for unsupported type: " + DBObjectTypeHelper.GetString(type));
                default:
                    throw new System.ApplicationException("Trying to find id for unsupported type: " + DBObjectTypeHelper.GetString(type));
            }
            return id > 0;
        }

        /// <summary>
        /// Populates the definition property of the passed in IDBObject
        /// </summary>
        /// <param name="dbObject">The IDBObject to fill</param>
        public void PopulateDefinition( IDBObject dbObject )
        {
            // Other types keep their Definition unchanged.
            if ( dbObject.Type == DBObjectType.Procedure )
                dbObject.Definition = this.GetStoredProcDefinition( dbObject.Name );
        }


        /// <summary>
        /// Populates the id of the passed in IDBObject from the database
        /// </summary>
        /// <param name="dbObject">The IDBObject to find the Id of</param>
        public int PopulateId( IDBObject dbObject )
        {
            // Null objects and blank names throw before any query. The id is returned, not stored
            // on dbObject, and is -1 when no object matches.
            if ( dbObject == null )
                throw new System.ApplicationException( "Trying to find id of a null db object" );
            if ( dbObject.Name == null || dbObject.Name.Trim().Equals( string.Empty ) )
                throw new System.ApplicationException( "Trying to find id of a db object that has an empty name" );
            return this.GetId( dbObject.Type, dbObject.Name );           
        }

        /// <summary>
        /// Populates the created property of the IDBObject passed in
        /// </summary>
        /// <param name="dbObject">The IDBObj to populate the Created for</param>
        public void PopulateCreated( IDBObject dbObject )
        {
            // Each Populate call runs its own info query. The guard leaves Created unchanged when
            // the info set has no table or row; a DBNull Created makes Convert.ToDateTime throw
            // InvalidCastException.
            System.Data.DataSet dsInfo = this.GetInfoDataSet( dbObject );
            if ( DataHelper.IsNullOrEmpty( dsInfo ) || DataHelper.IsNullOrEmpty( dsInfo.Tables[ 0 ] ) || DataHelper.IsNullOrEmptyObject( dsInfo.Tables[ 0 ].Rows[ 0 ] ) )
                return;
            dbObject.Created = System.Convert.ToDateTime( dsInfo.Tables[ 0 ].Rows[ 0 ][ "Created" ] );
        }

        /// <summary>
        /// Populates the PopulateLastAltered of the IDBObject passed in
        /// </summary>
        /// <param name="dbObject">The IDBObject</param>
        public void PopulateLastAltered( IDBObject dbObject )
        {
            // As PopulateCreated, but reads LastAltered; for tables that column is
            // sysobjects.refdate.
            System.Data.DataSet dsInfo = this.GetInfoDataSet( dbObject );
            if (DataHelper.IsNullOrEmpty(dsInfo) || DataHelper.IsNullOrEmpty(dsInfo.Tables[0]) || DataHelper.IsNullOrEmptyObject(dsInfo.Tables[0].Rows[0]) )
                return;
            dbObject.LastAltered = System.Convert.ToDateTime(dsInfo.Tables[0].Rows[0]["LastAltered"]);
        }


        /// <summary>
        /// Populates the columns of a table
        /// </summary>
        /// <param name="table">The table to populate</param>
        public void PopulateColumns( ITable table )
        {
            // Both checks come before Columns is reset, so a bad argument leaves the table's
            // columns as they were.
            if ( table == null )
            {
                string error = string.Format( "Trying to get a list of columns for a table but the table provided is null" );
                throw new System.ApplicationException( error );
            }
            else if ( table.Name == null || table.Name.Trim().Equals( string.Empty ) )
            {
                string error = string.Format( "Trying to get a list of columns for a table, but the name of the table is empty" );
                throw new System.ApplicationException( error );
            }
            // Replaced before the query, so a table with no rows returned ends with an empty
            // collection, not its old columns.
            table.Columns = new ColumnCollection();
            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            parms.Add( "@TableName" , table.Name );
            System.Data.DataSet dsColumns = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetTableColumns,
            "Columns",
            parms 
            );

            // only populate the columns when data returned
            if ( DataHelper.IsNullOrEmpty(dsColumns) || DataHelper.IsNullOrEmpty(dsColumns.Tables[0]) )
                return;   

            foreach (System.Data.DataRow dr in dsColumns.Tables[0].Rows )
            {
                if ( ! DataHelper.IsNullOrEmpty( dr ) )
                {
                    // Rows the factory cannot turn into a column give null and are skipped.
                    IColumn col = DBObjectFactory.BuildColumnFromRow(dr);
                    if (col != null)
                        table.Columns.Add(col);
                }
            }
        }

        /// <summary>
        /// Returns a string value containing the definition of a stored proc
        /// </summary>
        /// <param name="procName">Name of the proc</param>
        public string GetStoredProcDefinition( string procName )
        {
            // A blank name gives an empty string with no query.
            if ( procName == null || procName.Trim().Equals(string.Empty) )
                return string.Empty;
            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            parms.Add( "@ProcName" , procName );           
            
            System.Data.DataSet dsResults = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetProcedureDef,
                Default_DataSet_Name,
                parms 

            );
            if ( dsResults == null || dsResults.Tables == null || dsResults.Tables.Count <= 0 || dsResults.Tables[0] == null || dsResults.Tables[0].Rows == null )
                return string.Empty;
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            // Long definitions span several syscomments rows, so all rows are appended. A DBNull
            // value passes the null check and its ToString is empty, so it adds nothing.
            foreach ( System.Data.DataRow dr in dsResults.Tables[ 0 ].Rows )
            {
                if ( dr[ "Definition" ] != null )
                    ret.Append( dr[ "Definition" ].ToString() );
            }
            return ret.ToString();
        }


        /// <summary>
        /// Returns the DataSet that will populate the partial values of the IDBObject passed in
        /// </summary>
        /// <param name="dbObject">The object to find the partial info of</param>
        protected System.Data.DataSet GetInfoDataSet( IDBObject dbObject )
        {
            // Returns null for types other than Procedure and Table, and when the query brings
            // back no usable row. For procedures the first row must also have a non-null Created.
            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            switch ( dbObject.Type )
            {
                case DBObjectType.Procedure :
                    parms.Add( "@ProcName" , dbObject.Name );
                System.Data.DataSet ds = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetProcedureInfo,
                Default_DataSet_Name,
                parms 
                );

                        if ( !( ds == null || ds.Tables == null || ds.Tables[0] == null || ds.Tables[0].Rows == null || ds.Tables[0].Rows.Count <= 0 || ds.Tables[ 0 ].Rows[ 0 ] == null ||
                                ds.Tables[ 0 ].Rows[ 0 ][ "Created" ] == null ) )
                    return ds;
                    break;
                case DBObjectType.Table:
                parms.Add("@tableName" , dbObject.Name );
                System.Data.DataSet dsInfo = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetTableInfo,
                    "TableInfo",
                    parms 
                );
                if ( !( DataHelper.IsNullOrEmpty(dsInfo) || DataHelper.IsNullOrEmpty(dsInfo.Tables[0]) || DataHelper.IsNullOrEmpty(dsInfo.Tables[0].Rows[0]) ) )
                    return dsInfo;
                break;
                default :
                    break;

            } // switch
            return null;
        }

        /// <summary>
        /// Returns the id of a DBObject on a defined type and name
        /// If the object cannot be located -1 will be returned         
        /// </summary>
        /// <param name="type">The type of the object to find the id for</param>
        /// <param name="name">name of the object</param>
        protected int GetId( DBObjectType type , string name )
        {
            // Other and unknown types throw; the four supported ones return -1 when nothing
            // matches.
            switch ( type )
            {
                case DBObjectType.Procedure:
                    return this.FindProcedureId( name );
                case DBObjectType.Function:
                    return this.FindFunctionId( name );                    
                case DBObjectType.Table:
                    return this.FindTableId( name );
                case DBObjectType.View:
                    return this.FindViewId( name );
                case DBObjectType.Other:
                    throw new ApplicationException( "Type: " + DBObjectTypeHelper.GetString( type ) + " not supported yet" );
                default :
                    throw new ApplicationException( "Unrecognized type: " + DBObjectTypeHelper.GetString( type ) );
            }
        }

        /// <summary>
        /// Finds the ID of a proc on the database- the proc must exist, otherwise this will error out
        /// </summary>
        protected int FindProcedureId( string name )
        {
            return this.FindObjectId( name, DMStrings.ProcedureStr );
        }

        /// <summary>
        /// Finds the id of a table on the database, the table must exist else the method throws an error
        /// </summary>
        protected int FindTableId( string name )
        { 
            return this.FindObjectId( name, DMStrings.TableStr );
        }

        /// <summary>
        /// Finds the id of a view on the database, the view must exist else the method throws an error
        /// </summary>
        protected int FindViewId( string name )
        {
            return this.FindObjectId( name, DMStrings.ViewStr );
        }

        /// <summary>
        /// Finds the id of a function on the database, the function must exist else the method throws an error
        /// </summary>
        protected int FindFunctionId( string name )
        {
            return this.FindObjectId( name, DMStrings.FunctionStr );
        }

        /// <summary>
        /// Finds the id of a passed in on the database, the type of object must be specified and the object must exist in the database
        /// else this method will error out
        /// </summary>
        protected int FindObjectId( string name, string typeName )
        {
            // The SQL maps words and short codes to sysobjects type codes: PROCEDURE or P to P,
            // FUNCTION, F or FN to FN, TABLE, T or U to U, VIEW or V to V. Any other type raises a
            // severity 16 error. FN matches only scalar functions, so table-valued ones are never
            // found.
            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            parms.Add( "@Type" , typeName );
            parms.Add( "@Name", name );
            System.Data.DataSet ds = this.GetDataSet( 
            @"
            DECLARE @typeCode varchar(10)

            SELECT @typeCode=
			            CASE(@Type)
				            WHEN 'PROCEDURE' THEN 'P'
				            WHEN 'P' THEN 'P'

			                WHEN 'FUNCTION' THEN 'FN'
				            WHEN 'F' THEN 'FN'
				            WHEN 'FN' THEN 'FN'

				            WHEN 'TABLE' THEN 'U'
				            WHEN 'T' THEN 'U'
				            WHEN 'U' THEN 'U'

				            WHEN 'VIEW' THEN 'V'
				            WHEN 'V' THEN 'V'

				            ELSE	--THROW ERROR
					            'error'
				            --'test'
            /*					RAISERROR('Unrecognized objec type')
					            RAISERROR('ERROR',15,1,1,1,1)*/

			            END
            IF @typeCode='error'
            BEGIN
	            RAISERROR ('Unrecognized objec type:  %s',16,1,@Type);
            end

            SELECT id				as [id]
            FROM sysobjects
            WHERE name=@name and type=@typeCode AND schema_ver = 0
            ",
    Default_DataSet_Name,
    parms 
            );
            // No matching row gives -1 rather than an error; with several rows only the first id
            // is used.
            if ( ds == null || ds.Tables == null || ds.Tables[0] == null || ds.Tables[0].Rows == null || ds.Tables[0].Rows.Count <= 0 ||
                        ds.Tables[ 0 ].Rows[ 0 ] == null || ds.Tables[ 0 ].Rows[ 0 ][ "id" ] == null )
                return -1;
            return System.Convert.ToInt32( ds.Tables[ 0 ].Rows[ 0 ][ "id" ] );
        }

        /// <summary>
        /// Returns a new instance storedproc stored procedure located in the database with name passed in, if 
        /// while retrieving the information we don't see anything back then we will return null
        /// </summary>
        protected IDBObject GetProcedureFromDB( string name)
        {
            // Only null and empty names return early; a blank name is sent to the query.
            if ( name == null || name.Equals( string.Empty ) )
                return null;

            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            parms.Add( "@ProcName" , name );
            // The info query filters on name alone, so a function of that name also comes back and
            // is built as a StoredProcedure.
            System.Data.DataSet dsResults = this.GetDataSet( SqlConsts.Procedure_DBReflectorGetProcedureInfo,
                Default_DataSet_Name,
                parms 
                );

            if ( dsResults == null || dsResults.Tables == null 
                || dsResults.Tables[0] == null || dsResults.Tables[0].Rows == null || dsResults.Tables[0].Rows.Count <= 0 
                || dsResults.Tables[0].Rows[0] == null )
                return null;
            return this.BuildStoredProcFromRow( dsResults.Tables[ 0 ].Rows[ 0 ] );
        }

        /// <summary>
        /// The row needs Id, Name, Created and LastAltered columns, or the DataRow indexer throws
        /// ArgumentException. A DBNull Id or date makes Convert throw InvalidCastException.
        /// </summary>
        protected IDBObject BuildStoredProcFromRow( System.Data.DataRow dr )
        {
            if ( dr == null )
                return null;
            string name = string.Empty;
            int id = -1;

            System.DateTime created = System.DateTime.Now;
            System.DateTime lastAltered = System.DateTime.Now;

            if ( dr[ "Id" ] != null )
                id = System.Convert.ToInt32( dr[ "Id" ] );
            if ( dr[ "Name" ] != null )
                name = dr[ "Name" ].ToString();
            if ( dr[ "Created" ] != null )
                created = System.Convert.ToDateTime( dr[ "Created" ] );
            if ( dr[ "LastAltered" ] != null )
                lastAltered = System.Convert.ToDateTime( dr[ "LastAltered" ] );
            // The helper is given both to the constructor and to DBObjectHelper.
            IDBObject ret = new StoredProcedure( this, name, created, lastAltered );
            ret.Id = id;
            ret.DBObjectHelper = this;
            return ret;
        }

        #endregion


        /// <summary>
        /// A null object is ignored silently; a blank name throws before anything is sent.
        /// </summary>
        internal void DropDBObject( IDBObject obj )
        {
            // its just a way of checking whether the object passed in is null or not
            if ( obj == null )
                return;
            if ( obj.Name == null || obj.Name.Trim().Equals(string.Empty) )
                throw new System.ApplicationException( "Cannot create the database object because it doesn't have a name" );
            string objType = DBObjectTypeHelper.GetString( obj.Type );
            System.Collections.IDictionary parms = new System.Collections.Hashtable();
            parms.Add( "@Name" , obj.Name );
            parms.Add( "@Type" , objType );
            this.ExecuteNonQueryProc( SqlConsts.sp_DropDBObject, parms );
        }
    }

    /// <summary>
    /// These words must stay among those the CASE in FindObjectId's SQL accepts, or the lookup
    /// raises its unrecognized-type error.
    /// </summary>
    public class DMStrings
    {
        public DMStrings()
        {
        }
        public static readonly string ProcedureStr = "PROCEDURE";
        public static readonly string TableStr = "TABLE";
        public static readonly string FunctionStr = "FUNCTION";
        public static readonly string ViewStr = "VIEW";
    }
}
