/*
 * Holds two fixed names for each create option: a short token and a human-readable label.
 * DBCreateOptionsHelper matches input text against both, ignoring case, and returns the token from
 * GetString and the label from GetDescription.
 */
using System;

namespace Evdanix.Common.DBReflector.DataAccess
{
	public sealed class DBCreateOptionsStrings
	{
		/// <summary>
		/// Throws, so the class is used only through its static fields.
		/// </summary>
		private DBCreateOptionsStrings()
		{
			throw new ApplicationException("Trying to create " + GetType().FullName + " object");
		}

		#region string representations
		public static readonly string CreateNonExistingStr = "CreateNonExisting";
		public static readonly string CreateNewerStr = "CreateNewer";
		public static readonly string CreateAlwaysStr = "CreateAlways";
		public static readonly string NeverCreateStr = "NeverCreate";
		/// <summary>
		/// GetType never compares against this; unmatched text falls through to Undefined anyway.
		/// </summary>
		public static readonly string UndefinedStr = "Undefined";
		#endregion
		#region Human string reps
		public static readonly string CreateNonExistingHuman = "Create non-existing";
		public static readonly string CreateNewerHuman = "Create newer only";
		public static readonly string CreateAlwaysStrHuman = "Create always";
		public static readonly string NeverCreateHuman = "Never create";
		public static readonly string UndefinedHuman = "Undefined";
		#endregion
	}
}
