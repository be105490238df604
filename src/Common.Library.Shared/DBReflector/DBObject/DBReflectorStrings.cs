using System;

namespace Evdanix.Common.DBReflector
{

    ///<summary>
    /// Some common strings that are used within the DBReflector module
    ///</summary>
    public class DBReflectorStrings
    {
        /// <summary>
        /// Remove the default constructor
        /// </summary>
        private DBReflectorStrings()
        {
            // Only the static fields are meant to be used; constructing an instance throws.
            throw new ApplicationException("Attempting to create object DBReflectorStrings");
        }

        ////////////////////////////////////////////////
        // DBObject type strings
        public static readonly string TableStr = "Table";
        /// <summary>
        /// DBObjectTypeHelper.GetType matches these case-insensitively, and they appear in factory
        /// error messages. Changing one changes which input text is recognized.
        /// </summary>
        public static readonly string ProcedureStr = "Procedure";
        public static readonly string FunctionStr = "Function";
        public static readonly string ViewStr = "View";
        public static readonly string OtherStr = "Other";

        ////////////////////////////////////////////////
        // used in the case of several SPs
        public static readonly string NameStr = "Name";
        public static readonly string CreatedStr = "Created";
        public static readonly string LastAlteredStr = "LastAltered";
        public static readonly string IdStr = "id";
        public static readonly string TypeStr = "DBObjectType";

        ////////////////////////////////////////////////
        // column specific columns

        // strings for the columns
        public static readonly string TableNameStr = "TableName";
        /// <summary>
        /// BuildColumnFromRow indexes a DataRow by these names. A result set without a matching
        /// column makes the indexer throw ArgumentException.
        /// </summary>
        public static readonly string ColumnNameStr = "ColumnName";
        public static readonly string OrdinalPositionStr = "OrdinalPosition";
        public static readonly string IsPrimaryKeyStr = "IsPrimaryKey";
        public static readonly string IsNullableStr = "IsNullable";
        public static readonly string DataTypeStr = "DataType";
        public static readonly string CharacterMaxLenStr = "CharacterMaxLen";
    }
}
