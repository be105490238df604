using System;
using Evdanix.Common.DBReflector;
using Evdanix.Common.DBReflector.DataAccess;

namespace Evdanix.Common.DBReflector.DataAccess
{
	/// <summary>
	/// Responsible for processing requests to create <see cref="IDBObject" /> objects
	/// </summary>
	public class DBObjectCreator : IDBObjectCreator
	{
		private string _connectionString = null;
		private DBReflectorDataManager dMan;

		public DBObjectCreator(string connectionString)
		{
			_connectionString = connectionString;
			dMan = new DBReflectorDataManager(connectionString);
		}

		/// <summary>
		/// Implementation of <see cref="IDBObjectCreator" />
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="options"></param>
		public void CreateDBObject(IDBObject obj, DBCreateOptions options)
		{
			// see if we really need to handle this request
			if(options == DBCreateOptions.NeverCreate 
				|| options == DBCreateOptions.Undefined )
			{
				// These options return before the type check, so an unsupported type is only
				// reported when something would actually be created.
				return;
			}

			// make sure that this object is ok
			string type = string.Empty;
			// The type string is used only to reject object types that are not supported.
			switch(obj.Type)
			{
				case DBObjectType.Procedure:
					type = SqlConsts.procTypeString;
					break;
				case DBObjectType.Function:
					type = SqlConsts.functionTypeString;
					break;
				case DBObjectType.View:
					type = SqlConsts.viewTypeString;
					break;
				case DBObjectType.Table:
					type = SqlConsts.tableTypeString;
					break;
				default:
					type = string.Empty;
					break;
			}

			// check to see that we really have a type
			if( type == null || type.Equals(string.Empty) )
			{
				string msg = "Unrecognized type, cannot create object: " + obj.Name;
				throw new ApplicationException(msg);
			}

			// now what to do, check to see if we should create and
			// then just return
			if( options == DBCreateOptions.CreateNonExisting )
			{
				CreateNonExisting(obj);
				return;
			}
			else if( options == DBCreateOptions.CreateAlways )
			{
				CreateAlways(obj);
				return;
			}
			else if( options == DBCreateOptions.CreateNewer )
			{
				CreateNewer(obj);
				return;
			}
			else // dont believe that we should get to this point ever !!
			{
				string msg = "Unrecognized create database options: " + options;
				throw new ApplicationException(msg);

			}
		}

		public void CreateDBObjects( System.Collections.IList objects, DBCreateOptions options)
		{
			// Objects run in list order and the first failure stops the loop. Objects created
			// before the failure stay created.
			if( objects == null || objects.Count <= 0 ){ return; }

			// iterate and let each one do their thing
			foreach(IDBObject createThis in objects)
			{
				CreateDBObject(createThis, options);
			}
		}

		public void CreateDBObjects( DBObjectCreateCollection objects)
		{
			if( objects == null || objects.Count <= 0 ){ return; }

			// iterate and let each one do their thing
			foreach(DBObjectCreate createThis in objects)
			{
				CreateDBObject(createThis.DBObject, createThis.CreateOptions);
			}
		}



		/// <summary>
		/// Performs the steps to build the database object
		/// </summary>
		/// <param name="obj"></param>
		private void DoCreateObject(IDBObject obj)
		{
			// first off make sure that you have a valid definition
			if( obj.Definition == null || obj.Definition.Trim().Equals(String.Empty) )
			{
				// Checked before anything is dropped, so an object with no definition is never
				// removed.
				throw new ApplicationException("Trying to create a database object, but there is no definition for it");
			}

			// drop and create in one transaction, so that a definition that fails leaves the existing object
			using( System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope() )
			{
				// first drop the existing object
				dMan.DropDBObject(obj);

				// then run the statment
				dMan.ExectueNonQuery(obj.Definition);
				scope.Complete();
			}
		}

		private void CreateNewer( IDBObject obj )
		{
			// attempt to build the database object from the target database
			IDBObject dbObject = dMan.BuildDBObjectFromDataBase(obj.Type, obj.Name);

			// now see what we should do, check to see if the input objec is newer
			if( dbObject == null )
			{
				// Nothing of this type and name exists in the target, so it is created outright.
				DoCreateObject(obj);
				return;
			}

			// now just see if the supplied object is newer or not
			DateTime oldOneDate = obj.LastAltered;
			DateTime databaseOne = dbObject.LastAltered;

			// Create only when the database copy was altered strictly earlier. Equal dates leave
			// it untouched. For procedures and functions, both LastAltered reads may query the
			// database.
			if( DateTime.Compare(databaseOne, oldOneDate) < 0 )
			{
				DoCreateObject(obj);
			}
		}


		private void CreateNonExisting( IDBObject obj )
		{
			IDBObject dbObject = dMan.BuildDBObjectFromDataBase(obj.Type, obj.Name);
			// check to see if this thang exists or not
			if( dbObject == null )
			{
				// An existing object is left alone, even if its definition differs.
				DoCreateObject(obj);
			}
		}

		private void CreateAlways( IDBObject obj )
		{
			DoCreateObject(obj);
		}


	}
}
