using System;

namespace Evdanix.Common.DBReflector.DataAccess
{
	/// <summary>
	/// Pairs an object with how it should be created. The default constructor leaves the option as
	/// Undefined, which DBObjectCreator skips.
	/// </summary>
	public class DBObjectCreate
	{
		private IDBObject 		_object;
		private DBCreateOptions _createOptions;

		public DBObjectCreate()
		{
			_createOptions = DBCreateOptions.Undefined;
		}

		/// <summary>
		/// Creates a new instance of <see cref="DBObjectCreate" /> for the specified paramaters
		/// </summary>
		public DBObjectCreate( IDBObject dbObject, DBCreateOptions createOptions)
		{
			DBObject		= dbObject;
			CreateOptions	= createOptions;
		}

		#region public properties
		public IDBObject DBObject
		{
			get { return _object; }
			set { _object = value; }
		}

		public DBCreateOptions CreateOptions
		{
			get { return _createOptions; }
			set { _createOptions = value; }
		}
		#endregion

		/// <summary>
		/// Gets the hash code for this object in which the hash code for this
		/// object will be the same if the underlying object and create options share the same hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Sum of both hashes, built from the same members Equals compares. A null DBObject
			// adds 0.
			return (DBObject == null ? 0 : DBObject.GetHashCode()) + CreateOptions.GetHashCode();
		}

		/// <summary>
		/// Overridden to test for equality based on the underlying <see cref="DBObject" />
		/// and the <see cref="CreateOptions" />
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if( obj == null ) { return false; }
			try
			{
				// An argument of another type fails this cast and returns false. object.Equals
				// below handles a null DBObject on either side.
				DBObjectCreate creater = (DBObjectCreate)obj;
				IDBObject objOne = creater.DBObject;
				DBCreateOptions optionsOne = creater.CreateOptions;

				// compare this object with the supplied one
				if( object.Equals(DBObject, objOne)
					&& CreateOptions.Equals(optionsOne) )
				{
					return true;
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}
	}
}
