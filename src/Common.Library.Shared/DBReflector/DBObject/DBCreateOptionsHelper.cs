using System;

namespace Evdanix.Common.DBReflector.DataAccess
{
	/// <summary>
	/// <see cref="DBCreateOptionsHelper" /> is responsible for providing simple utilities
	/// so that the states of the <see cref="DBCreateOptions"/> dont have to be known
	/// </summary>
	public class DBCreateOptionsHelper
	{
		/// <summary>
		/// ensure that this class can not be constructed
		/// </summary>
		private DBCreateOptionsHelper()
		{
			// Static helpers only. The constructor throws, so no instance can ever be completed.
			throw new ApplicationException("Trying to create " + GetType().FullName + " object");
		}

		/// <summary>
		/// Gets the <see cref="DBCreateOptions" /> represented by the supplied string
		/// </summary>
		/// <param name="typeStr">The string rep of the type.</param>
		/// <returns></returns>
		public static DBCreateOptions GetType(string typeStr)
		{
			// Accepts either the stored name or the human text, case-insensitively, e.g.
			// "createnewer" and "Create newer only" both give CreateNewer. A null or unknown
			// string falls through to Undefined instead of throwing, because string.Compare orders
			// null before any string.
			if( string.Compare(typeStr, DBCreateOptionsStrings.CreateNonExistingStr, true) == 0
				|| string.Compare(typeStr, DBCreateOptionsStrings.CreateNonExistingHuman, true) == 0 )
			{
				return DBCreateOptions.CreateNonExisting;
			}
			else if( string.Compare(typeStr, DBCreateOptionsStrings.CreateNewerStr, true) == 0
				|| string.Compare(typeStr, DBCreateOptionsStrings.CreateNewerHuman, true) == 0  )
			{
				return DBCreateOptions.CreateNewer;
			}
			else if( string.Compare(typeStr, DBCreateOptionsStrings.CreateAlwaysStr, true) == 0
				|| string.Compare(typeStr, DBCreateOptionsStrings.CreateAlwaysStrHuman, true) == 0)
			{
				return DBCreateOptions.CreateAlways;
			}
			else if( string.Compare(typeStr, DBCreateOptionsStrings.NeverCreateStr, true) == 0
				|| string.Compare(typeStr, DBCreateOptionsStrings.NeverCreateHuman, true) == 0)
			{
				return DBCreateOptions.NeverCreate;
			}
			// The Undefined strings are not matched above, but they still map back to Undefined
			// through this fallback.
			return DBCreateOptions.Undefined;
		}

		/// <summary>
		/// Returns the string representation of this type  based on the new defintion.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string GetString(DBCreateOptions type)
		{
			// Returns the name form that GetType parses, so GetType(GetString(x)) gives back x for
			// every option.
			switch( type )
			{
				case DBCreateOptions.CreateNonExisting:
					return DBCreateOptionsStrings.CreateNonExistingStr;
				case DBCreateOptions.CreateNewer:
					return DBCreateOptionsStrings.CreateNewerStr;
				case DBCreateOptions.CreateAlways:
					return DBCreateOptionsStrings.CreateAlwaysStr;
				case DBCreateOptions.NeverCreate:
					return DBCreateOptionsStrings.NeverCreateStr;
				default:
					return DBCreateOptionsStrings.UndefinedStr;
			}
		}

		/// <summary>
		/// Gets the human readable description of the supplied <see cref="options" />
		/// </summary>
		/// <param name="options">The <see cref="DBCreateOptions" /> to get the 
		/// descriptin of.</param>
		/// <returns></returns>
		public static string GetDescription(DBCreateOptions options)
		{
			// Display text. GetType also accepts these strings as input, so editing one changes
			// which inputs parse.
			switch(options)
			{
				case DBCreateOptions.CreateNonExisting:
					return DBCreateOptionsStrings.CreateNonExistingHuman;
				case DBCreateOptions.CreateNewer:
					return DBCreateOptionsStrings.CreateNewerHuman;
				case DBCreateOptions.CreateAlways:
					return DBCreateOptionsStrings.CreateAlwaysStrHuman;
				case DBCreateOptions.NeverCreate:
					return DBCreateOptionsStrings.NeverCreateHuman;
				default:
					return DBCreateOptionsStrings.UndefinedHuman;
			}
		}
	}
}
