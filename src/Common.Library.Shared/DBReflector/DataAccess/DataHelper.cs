using System;
using System.Data;
using System.Data.SqlClient;
using Evdanix.Common.DBReflector;

namespace Evdanix.Common.DBReflector.DataAccess
{
	/// <summary>
	/// Various helper methods for ADO.Net
	/// </summary>
	public class DataHelper
	{
		private DataHelper()
		{
			string msg = string.Format("Tyring to create an object of type: {0}", GetType().FullName);
			throw new ApplicationException(msg);
		}
		/// <summary>
		/// Returns if a DataSet is null or empty thereby not containing
		/// any data
		/// </summary>
		/// <param name="ds">The DataSet to check</param>
		/// <returns></returns>
		public static bool IsNullOrEmpty(DataSet ds)
		{
			if( ds == null 
				|| ds.Tables == null
				|| ds.Tables.Count <= 0 )
			{
				// A DataSet with no tables counts as empty.
				return true;
			}

			foreach(DataTable dt in ds.Tables)
			{
				if( dt != null
					&& dt.Rows != null
					&& dt.Rows.Count > 0 )
				{
					// Only row counts matter here. A table whose rows are all blank still makes
					// the set non-empty, unlike the DataTable overload.
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns if a DataTable is null or empty thereby not containing
		/// any data
		/// </summary>
		/// <param name="dt">The DataTable to check</param>
		/// <returns></returns>
		public static bool IsNullOrEmpty(DataTable dt)
		{
			if( dt == null || dt.Rows == null)
			{
				return true;
			}

			if( dt.Rows.Count <= 0 )
			{
				return true;
			}

			foreach(DataRow dr in dt.Rows)
			{
				// A table counts as empty only when every row is blank by the DataRow overload.
				if( !DataHelper.IsNullOrEmpty(dr) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns if a DataRow is null or empty thereby not containing
		/// any data
		/// </summary>
		/// <param name="dr">The DataRow to check</param>
		/// <returns></returns>
		public static bool IsNullOrEmpty(DataRow dr)
		{
			if( dr == null )
			{
				return true;
			}

			// check to see if you have columns
			if( dr.Table == null 
				|| dr.Table.Columns == null)
			{
				// A row with no columns to inspect is treated as holding data.
				return false;
			}

			foreach(DataColumn dc in dr.Table.Columns)
			{
				// DBNull and whitespace-only values count as blank, because
				// DBNull.Value.ToString() is an empty string.
				if( dr[dc] != null 
					&& !dr[dc].ToString().Trim().Equals(String.Empty) )
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsNullOrEmptyObject(object obj)
		{
			// Only null and DBNull count. An empty string is not treated as empty here.
			if( obj == null 
				|| obj.Equals(DBNull.Value)) 
			{ return true; }
			return false;
		}

	}
}
