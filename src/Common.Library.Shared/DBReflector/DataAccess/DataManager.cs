using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;

namespace Evdanix.Common.DBReflector.DataAccess
{
	/// <summary>
	/// Utilities to do common exectutions using ADO.Net
	/// </summary>
	public class DataManager
	{
		/// <summary>
		/// Names of stored procedures that must exist in the target database.
		/// </summary>
		protected static readonly string sp_GetAllProcedureInfo = "DBReflectorGetAllProcedureInfo";
		protected static readonly string sp_GetProcedureName = "DBReflectorGetProcedureInfo";
		protected static readonly string sp_GetProcedureDef = "DBReflectorGetProcedureDef";

		private string _connectionString;
		
		/// <summary>
		/// Creates a new DataManager instance
		/// </summary>
		/// <param name="connectionString">ConnectionString to be used for new connections</param>
		public DataManager(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Returns a new <see cref="SqlConnection" /> using the connection string of this
		/// object
		/// </summary>
		/// <returns></returns>
		private SqlConnection GetConnection()
		{
			// Returns a new, closed connection on every call. Each public method closes and
			// disposes its own connection.
			SqlConnection conn = new SqlConnection(_connectionString);
			return conn;
		}

		/// <summary>
		/// Returns a DataSet based on the sqlString supplied
		/// </summary>
		/// <param name="sqlString">The string that will be executed against the database</param>
		/// <param name="tableName">The name the table that will be generated, can not be null</param>
		/// <param name="parms">Parameters to use with execution of the <see cref="sqlString"/></param>
		/// <returns></returns>
		public DataSet GetDataSet(string sqlString, string tableName, IDictionary parms)
		{
			SqlConnection conn = GetConnection();
			DataSet returnDs = new DataSet();

			try
			{
				// Fill opens and closes the connection itself when it is closed, so no explicit
				// Open is needed here.
				SqlDataAdapter da = new SqlDataAdapter(sqlString, conn);

				#region CommandTimeout
				// Timeout in seconds. When the setting is absent the SqlCommand default of 30
				// seconds applies. A non-numeric value throws FormatException before any query
				// runs.
				string to = ConfigurationManager.AppSettings["Database.CommandTimeout"];
				if( to != null )
				{
					da.SelectCommand.CommandTimeout = int.Parse(to);
				}
				#endregion

				// add the parameters
				if( parms != null )
				{
					foreach(string key in parms.Keys)
					{
						// Keys are used as parameter names exactly as given, so they must match
						// the names the SQL uses, e.g. "@name". Each type is inferred from its
						// value.
						da.SelectCommand.Parameters.AddWithValue(key, parms[key]);
					}
				}
				// tableName must not be null. The filled table and the DataSet both take this
				// name.
				da.Fill(returnDs, tableName);
				returnDs.DataSetName = tableName;
			}
			finally
			{
				// Runs even when the query fails, so the connection is always released and the
				// exception still propagates.
				conn.Close();
				conn.Dispose();
			}
			return returnDs;
		}

		/// <summary>
		/// Executes a stored procedure that will return no result set
		/// </summary>
		/// <param name="storedProcName">The name of the stored procedure</param>
		/// <param name="parms">Parms for the stored procedure, can be null</param>
		public void ExecuteNonQueryProc(string storedProcName, IDictionary parms)
		{
			SqlConnection conn = GetConnection();
			
			try
			{
				// make sure that the connection has been opened up
				if( conn.State != ConnectionState.Open )
				{
					// GetConnection always returns a new connection, so this always opens.
					conn.Open();
				}
				
				// create the command
				SqlCommand comm = conn.CreateCommand();
				comm.CommandText = storedProcName;
				comm.CommandType = CommandType.StoredProcedure;
				#region CommandTimeout
				string to = ConfigurationManager.AppSettings["Database.CommandTimeout"];
				if( to != null )
				{
					comm.CommandTimeout = int.Parse(to);
				}
				#endregion
				if( parms != null )
				{
					// add the parameters
					foreach(string key in parms.Keys)
					{
						comm.Parameters.AddWithValue(key, parms[key]);
					}
				}
				comm.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}

		}

		/// <summary>
		/// Executes a stored proc that wil return a scaler value
		/// </summary>
		/// <param name="storedProcName">The name of the stored procedure</param>
		/// <param name="parms">Parms for the stored procedure, can be null</param>
		/// <returns></returns>
		public object ExecuteScalerProc(string storedProcName, IDictionary parms)
		{
			SqlConnection conn = GetConnection();
			object ret;

			try
			{
				// make sure that the connection has been opened up
				if( conn.State != ConnectionState.Open )
				{
					conn.Open();
				}
				
				// create the command
				SqlCommand comm = conn.CreateCommand();
				comm.CommandText = storedProcName;
				comm.CommandType = CommandType.StoredProcedure;
				#region CommandTimeout
				string to = ConfigurationManager.AppSettings["Database.CommandTimeout"];
				if( to != null )
				{
					comm.CommandTimeout = int.Parse(to);
				}
				#endregion

				// add the parameters
				if( parms != null )
				{
					foreach(string key in parms.Keys)
					{
						comm.Parameters.AddWithValue(key, parms[key]);
					}
				}
				// Returns null when the procedure returns no rows, and DBNull.Value when the first
				// column of the first row is null.
				ret = comm.ExecuteScalar();
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}

			return ret;
		}

		/// <summary>
		/// Executes a specific non query string against the provided database
		/// </summary>
		/// <param name="sqlString"></param>
		public void ExectueNonQuery(string sqlString)
		{
			SqlConnection conn = GetConnection();
			try
			{
				// make sure that the connection has been opened up
				if( conn.State != ConnectionState.Open )
				{
					conn.Open();
				}

				// create the command
				SqlCommand comm = conn.CreateCommand();
				// The text runs as one batch exactly as given, with no parameters added.
				comm.CommandText = sqlString;
				comm.CommandType = CommandType.Text;

				#region CommandTimeout
				string to = ConfigurationManager.AppSettings["Database.CommandTimeout"];
				if( to != null )
				{
					comm.CommandTimeout = int.Parse(to);
				}
				#endregion

				comm.ExecuteNonQuery();	
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}	
		}
	}
}
