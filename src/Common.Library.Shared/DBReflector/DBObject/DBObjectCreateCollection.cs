using System;
using System.Data.SqlClient;
using System.Collections;

namespace Evdanix.Common.DBReflector.DataAccess
{
	public class DBObjectCreateCollection : CollectionBase		
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DBObjectCreateCollection(){}

		/// <summary>
		/// Indexer
		/// </summary>
		public DBObjectCreate this [int index]
		{
			get { return (DBObjectCreate)List[index]; }
		}

		/// <summary>
		/// Adds a create request
		/// </summary>
		/// <param name="createOptions">Create request to add</param>
		/// <returns>Index of the create request</returns>
		public int Add (DBObjectCreate createOptions)
		{
			return (List.Add(createOptions));
		}

		/// <summary>
		/// Determines if the create request is in collection
		/// </summary>
		/// <param name="createOptions">Create request instance</param>
		/// <returns>True if the create request is in collection; false if not</returns>
		public bool Contains(DBObjectCreate createOptions )
		{
			// Matches on DBObjectCreate.Equals, so both the object and the option must match.
			// IndexOf and Remove below ignore the option.
			return (List.Contains(createOptions));
		}
	
		/// <summary>
		/// Returns the number of create requests in the collection
		/// </summary>
		public int Count
		{
			get { return ( List.Count ); }
		}

		/// <summary>
		/// Gets the index of the specific database object
		/// </summary>
		/// <param name="dbObject">Database object instance</param>
		/// <returns>Index</returns>
		public int IndexOf ( IDBObject dbObject ) 
		{	 
			// Linear scan that returns the first request whose DBObject equals the argument, or
			// -1. For AbstractDBObject, equal means the same name, description and definition.
			for( int i = 0; i < List.Count; i++ )
			{
				if( object.Equals(this[i].DBObject, dbObject) ){ return i; }
			}
			return -1;
		}

		public void Insert(int index, object value)
		{			
			// Accepts any non-null value, but the indexer casts every entry to DBObjectCreate.
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes the specified database object
		/// </summary>
		/// <param name="dbObject">Database object instance</param>
		public void Remove ( IDBObject dbObject )
		{
			int index = IndexOf(dbObject);
			// Only the first matching request is removed. An object that is not present is
			// ignored.
			if( index >= 0 ){ List.RemoveAt(index); }
		}

		public static DBObjectCreateCollection ConvertCollection( DBObjectCollection collection)
		{
			// Every request defaults to CreateNonExisting.
			return ConvertCollection(collection, DBCreateOptions.CreateNonExisting);
		}

		public static DBObjectCreateCollection ConvertCollection( DBObjectCollection collection, DBCreateOptions options)
		{
			DBObjectCreateCollection retColl = new DBObjectCreateCollection();
			// Order is kept and every object gets the same option. A null collection throws.
			foreach(IDBObject dbObject in collection)
			{
				// set the value
				retColl.Add(new DBObjectCreate(dbObject, options));
			} 
			return retColl;
		}
	}
}
