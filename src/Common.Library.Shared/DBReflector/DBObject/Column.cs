using System;
using System.Data.SqlClient;

namespace Evdanix.Common.DBReflector
{
	/// <summary>
	/// Default implementation of <see cref="IColumn" /> interface
	/// </summary>
	[Serializable]
	public class Column :  IColumn
	{
		/// <summary>
		/// Plain holder for one column's metadata. No property checks the value it is given.
		/// </summary>
		private string name;
		private bool isNullable;
		private string tableName;
		private int ordinalPosition;
		private string dataType;
		private bool isPrimarykey;
		private int characterMaxLength;
		private string constraintType;
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public Column()
		{
			// Defaults are nullable and not a key. A column whose length is never set reports
			// int.MaxValue.
			IsNullable = true;
			IsPrimaryKey = false;
			CharacterMaxLength = int.MaxValue;
		}

		/// <summary>
		/// Creates a new Column object with the name and tablename specifsied
		/// </summary>
		/// <param name="name">The name of the Column</param>
		/// <param name="tableName">The name of the table that this column belongs to</param>
		public Column(string name, string tableName) : this() 
		{		
			// this() runs first, so the defaults are in place before the name and table are
			// assigned.
			Name = name; 
			TableName = tableName;
		}

		/// <summary>
		/// Creates a new Column object with the name and tablename specifsied
		/// </summary>
		/// <param name="name">The name of the Column</param>
		/// <param name="tableName">The name of the table that this column belongs to</param>
		/// <param name="isPrimaryKey">If this column is a primary key</param>
		public Column(string name, string tableName, bool isPrimaryKey) : this(name, tableName) 
		{ 
			// Runs after the two-argument constructor and overrides its IsPrimaryKey default of
			// false.
			IsPrimaryKey = isPrimaryKey;
		}

		#region public properties
		/// <summary>
		/// Name of the Column
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// If this Column is nullable or not, default is True
		/// </summary>
		public bool IsNullable
		{
			get { return isNullable; }
			set { isNullable = value; }
		}

		/// <summary>
		/// The name of the table that this column belongs to
		/// </summary>
		public string TableName
		{
			get { return tableName; }
			set { tableName = value; }
		}

		/// <summary>
		/// Retrieves the sequence number of the form in a table
		/// </summary>
		public int OrdinalPosition
		{
			get { return ordinalPosition; }
			set { ordinalPosition = value; }
		}

		/// <summary>
		/// Retrieves the datatype of the form in a table
		/// </summary>
		public string DataType
		{
			get { return dataType; }
			set { dataType = value; }
		}

		/// <summary>
		/// Retrieves the maximum length of the form in a table
		/// </summary>
		public int CharacterMaxLength
		{
			get { return characterMaxLength; }
			set { characterMaxLength = value; }
		}

		/// <summary>
		/// Informs whether the form in the table forms part of the primary key
		/// </summary>
		public bool IsPrimaryKey
		{
			get { return isPrimarykey; }
			set { isPrimarykey = value; }
		}

		/// <summary>
		/// Retrieves the type of the constraint of the column
		/// </summary>
		public string ConstraintType
		{
			// No default, so this stays null unless it is set.
			get { return constraintType; }
			set { constraintType = value; }
		}
		#endregion
	}
}
