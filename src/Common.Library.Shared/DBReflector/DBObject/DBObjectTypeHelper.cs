/*
 * Converts between DBObjectType values and the type names held in DBReflectorStrings. The names
 * are copied into static fields when the class is first used. GetType trims its input and matches
 * it case-insensitively. GetString and GetDescription give the same text for each value.
 */
using System;

namespace Evdanix.Common.DBReflector
{
    public class DBObjectTypeHelper
    {
        #region Variables
        /// <summary>
        /// Copied from DBReflectorStrings once, at type initialisation.
        /// </summary>
        private static readonly string tableStr = DBReflectorStrings.TableStr;
        private static readonly string procedureStr = DBReflectorStrings.ProcedureStr;
        private static readonly string functionStr = DBReflectorStrings.FunctionStr;
        private static readonly string viewStr = DBReflectorStrings.ViewStr;
        private static readonly string otherStr = DBReflectorStrings.OtherStr;
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Null, blank or unmatched input returns Other, and so does the text "Other", by falling
        /// through. For example, " procedure " is trimmed to "procedure", which equals "Procedure"
        /// ignoring case, giving Procedure.
        /// </summary>
        public static DBObjectType GetType(string typeStr)
        {
            if (typeStr == null || typeStr.Trim().Equals(string.Empty))
            {
                return DBObjectType.Other;
            }

            string str = typeStr.Trim();
            if (string.Compare(str, tableStr, true) == 0)
            {
                return DBObjectType.Table;
            }
            if (string.Compare(str, procedureStr, true) == 0)
            {
                return DBObjectType.Procedure;
            }
            if (string.Compare(str, functionStr, true) == 0)
            {
                return DBObjectType.Function;
            }
            if (string.Compare(str, viewStr, true) == 0)
            {
                return DBObjectType.View;
            }
            return DBObjectType.Other;
        }

        /// <summary>
        /// For each named enum member t, GetType(GetString(t)) returns t. The factories use this
        /// text in their exception messages.
        /// </summary>
        public static string GetString(DBObjectType type)
        {
            switch (type)
            {
                case DBObjectType.Table:
                    return tableStr;
                case DBObjectType.Procedure:
                    return procedureStr;
                case DBObjectType.Function:
                    return functionStr;
                case DBObjectType.View:
                    return viewStr;
                default:
                    return otherStr;
            }
        }

        /// <summary>
        /// Returns exactly what GetString returns for every value.
        /// </summary>
        public static string GetDescription(DBObjectType type)
        {
            switch (type)
            {
                case DBObjectType.Table:
                    return tableStr;
                case DBObjectType.Procedure:
                    return procedureStr;
                case DBObjectType.Function:
                    return functionStr;
                case DBObjectType.View:
                    return viewStr;
                default:
                    return otherStr;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Remove the default constructor
        /// </summary>
        private DBObjectTypeHelper()
        { }
        #endregion
    }
}
