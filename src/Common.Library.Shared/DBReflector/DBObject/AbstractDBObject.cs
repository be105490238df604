using System;
using System.Collections;
using System.Data.SqlClient;
using Evdanix.Common.DBReflector.DataAccess;
using System.Runtime.CompilerServices;

namespace Evdanix.Common.DBReflector
{
	/// <summary>
	/// Summary description for Database object.
	/// </summary>
	[Serializable]
	public abstract class AbstractDBObject : IDBObject
	{
		#region private members
		/// <summary>
		/// The ID of this characteristic
		/// </summary>
		protected int _Id;
		protected string _name;
		protected string _description;
		protected DateTime _created;
		protected DateTime _lastAltered;
		protected string _definition;
		protected IList _dependsOn;
		protected IDBObjetDataHelper _dbHelper;
		#endregion

		#region abstract property
		public abstract DBObjectType Type
		{
			get;
		}
		#endregion

		#region Constructor
		public AbstractDBObject()
		{
			// Both constructors start DependsOn as an empty list and both dates at the sentinel.
			// The Created and LastAltered getters treat any date earlier than one year after
			// SqlConsts.DEFAULT_DATE as not yet loaded.
			_dependsOn = new ArrayList();

			// set all the datetime fields to
			// 1790 so we can know if this
			// database object is not fully
			Created = DateTime.Parse(SqlConsts.DEFAULT_DATE);
			LastAltered = DateTime.Parse(SqlConsts.DEFAULT_DATE);
		}

		/// <summary>
		/// Creates a new DB object using the <see cref="helper" /> to 
		/// gather needed information.
		/// </summary>
		/// <param name="helper">The object to help out with filling the properties of this object</param>
        public AbstractDBObject(DBReflectorDataManager helper)
		{
			_dependsOn = new ArrayList();

			// set all the datetime fields to
			// 1790 so we can know if this
			// database object is not fully
			Created = DateTime.Parse(SqlConsts.DEFAULT_DATE);
			LastAltered = DateTime.Parse(SqlConsts.DEFAULT_DATE);

			// With a helper set, Id, Created, LastAltered and Definition load from the database on
			// first read.
			DBObjectHelper = helper;
		}
		#endregion

		#region public properties

		public int Id
		{
			get 
			{
				// Zero or less means not loaded. A positive result is cached, but a helper that
				// returns zero or less is asked again on every read.
				if( _Id <= 0 && DBObjectHelper != null )
				{
					_Id = DBObjectHelper.PopulateId(this);
				}
				return _Id; 
			}
			set { _Id = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		} 

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public DateTime Created
		{
			get 
			{
				// Make sure that
				// the created field has been populated
                if (_created.CompareTo(Convert.ToDateTime(SqlConsts.DEFAULT_DATE).AddYears(1)) < 0 && DBObjectHelper != null)
				{
					// check the type, some types are not populated in 
					// these manner so it doesn't make sense to try to populate it
					if( Type == DBObjectType.Procedure 
						|| Type == DBObjectType.Function)
					{
						// A failed lookup is swallowed, so the getter returns the sentinel date
						// and tries again on the next read.
						try
						{
							DBObjectHelper.PopulateCreated(this);
						}
						catch(Exception)
						{
						}
					}
				}
				return _created; 
			}
			set { _created = value; }
		}

		public DateTime LastAltered
		{
			get 
			{
				// Make sure that this object has been populated
                if (_lastAltered.CompareTo(Convert.ToDateTime(SqlConsts.DEFAULT_DATE).AddYears(1)) < 0 && DBObjectHelper != null)
				{
					// check the type, some types are not populated in 
					// these manner so it doesn't make sense to try to populate it
					if( Type == DBObjectType.Procedure 
						|| Type == DBObjectType.Function)
                   {
						try
						{
							DBObjectHelper.PopulateLastAltered(this);
						}
						catch(Exception)
						{
						}
					}
				}
				return _lastAltered; 
			}
			set { _lastAltered = value; }
		}

		public string Definition
		{
			get 
			{ 
				// Null, empty or whitespace-only text counts as missing. This reads _dbHelper
				// directly, which is the same field DBObjectHelper wraps.
				if( _definition == null || _definition.Trim().Equals(String.Empty) )
				{
					if( _dbHelper != null )
					{
						_dbHelper.PopulateDefinition(this);
					}
				}
				return _definition; 
			}
			// value must not be null, because it is trimmed before it is stored.
			set
			{ _definition = value.Trim(); }
		}
		#endregion

		#region Public Methods
		public void AddDependsOn(IDBObject dbObject)
		{
			if( _dependsOn == null )
			{
				_dependsOn = new ArrayList();
			}
			_dependsOn.Add(dbObject);
		}

		public void RemoveDependsOn(IDBObject dbObject)
		{
			if( _dependsOn == null )
			{
				_dependsOn = new ArrayList();
				return;
			}

			_dependsOn.Remove(dbObject);
		}
		public IList DependsOn
		{
			get
			{
				return _dependsOn;
			}
			set { _dependsOn = value; }

		}

		public void RefreshFromDB()
		{
			if( DBObjectHelper == null )
			{
				string msg = string.Format(
					"Trying to updata a database object but the DB helper is null");
				throw new ApplicationException(msg);
			}

			// Reset to the sentinels first so that a populate call which does not set a field
			// leaves it marked unloaded rather than stale. Unlike the getters, these calls are not
			// limited by type and their exceptions propagate.
			_lastAltered = DateTime.Parse(SqlConsts.DEFAULT_DATE);
			_created = DateTime.Parse(SqlConsts.DEFAULT_DATE);
			Definition = String.Empty;

			DBObjectHelper.PopulateCreated(this);
			DBObjectHelper.PopulateLastAltered(this);
			DBObjectHelper.PopulateDefinition(this);
		}

		public override bool Equals(object obj)
		{
            if (obj == null) { return false; }
			try
			{
				// An argument that is not an AbstractDBObject fails this cast and returns false
				// from the catch. So does a value that is null on only one side below.
				AbstractDBObject db = (AbstractDBObject)obj;
				Hashtable me = EqualMap();
				Hashtable other = db.EqualMap();
				// Only Name, Description and Definition are compared, so Type and Id do not affect
				// equality. Reading Definition on either side may query the database.
				foreach(string key in me.Keys)
				{
					object one = me[key];
					object two = other[key];
					if( one != null || two != null )
					{
						if( !one.Equals(two) ){ return false; }
					}
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		#endregion

		#region public properties
		public IDBObjetDataHelper DBObjectHelper
		{
			get { return _dbHelper; }
			set { _dbHelper = value; }
		}
		#endregion
		#region Non-Public Methods
		/// <summary>
		/// Overriden to implement a smarter hash code that will represent a
		/// hash based on the state of this object.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() 
		{
			// build a string method on the map then compute the hash of it
			Hashtable map = EqualMap();
			System.Text.StringBuilder build = new System.Text.StringBuilder();
			// Hashes the same fields Equals compares, so equal objects hash equally. The hash
			// changes when any of them changes, including when Definition is loaded lazily.
			foreach( string key in map.Keys )
			{
				build.Append(map[key]);
			}
			return build.ToString().GetHashCode();
		}

		protected Hashtable EqualMap()
		{
			Hashtable map = new Hashtable();

			// add all values that should be included in the calculation of Equals
			map.Add("Name", Name);
			map.Add("Description", Description);
			map.Add("Definition", Definition);

			return map;
		}
		#endregion
	}
}
