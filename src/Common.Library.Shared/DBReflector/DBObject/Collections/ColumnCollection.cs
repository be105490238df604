using System;
using System.Data.SqlClient;
using System.Collections;

namespace Evdanix.Common.DBReflector.Collections
{
	/// <summary>
	/// Column Collection
	/// </summary>
	public class ColumnCollection : CollectionBase		
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ColumnCollection(){}

		/// <summary>
		/// Indexer
		/// </summary>
		public IColumn this [int index]
		{
			get { return (IColumn)List[index]; }
		}

		/// <summary>
		/// Adds a column
		/// </summary>
		/// <param name="column">Column to add</param>
		/// <returns>Column index</returns>
		public int Add ( IColumn column )
		{
			// Duplicates are accepted. CollectionBase rejects a null column.
			return (List.Add(column));
		}

		/// <summary>
		/// Determines if column is in collection
		/// </summary>
		/// <param name="column">Column instance</param>
		/// <returns>True if column is in collection; false if not</returns>
		public bool Contains( IColumn column )
		{
			// Contains, IndexOf and Remove match with Equals. Column does not override it, so for
			// Column instances this is reference identity, and Remove takes out only the first
			// match.
			return (List.Contains(column));
		}
	
		/// <summary>
		/// Returns the number of columns in the collection
		/// </summary>
		public int Count
		{
			get { return ( List.Count ); }
		}

		/// <summary>
		/// Gets the index of the specific column
		/// </summary>
		/// <param name="column">Column instance</param>
		/// <returns>Index</returns>
		public int IndexOf ( IColumn column ) 
		{	 
			return (List.IndexOf(column)); 		
		}

		/// <summary>
		/// Removes the specified column
		/// </summary>
		/// <param name="column">Column instance</param>
		public void Remove ( IColumn column )
		{
			List.Remove(column);
		}

		/// <summary>
		/// Removes column based on an index
		/// </summary>
		/// <param name="index">Column index</param>
		public void RemoveAt(int index)
		{
			List.RemoveAt(index);
		}

		/// <summary>
		/// Clears the columns in the collection
		/// </summary>
		public void Clear()
		{
			List.Clear();
		}
	}
}
