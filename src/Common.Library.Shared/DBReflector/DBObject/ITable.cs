using Evdanix.Common.DBReflector.Collections;

namespace Evdanix.Common.DBReflector
{
    /// <summary>
    /// Columns may load on first access. FindColumn compares names case-insensitively and returns
    /// null when nothing matches or no columns exist.
    /// </summary>
    public interface ITable : IDBObject
    {
        ColumnCollection Columns { get; set; }

        /// <summary>
        /// This method will look up whether the specified column exists
        /// by performing a case insensitive compare on the Columns name property
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Will return null if the specified Column is not found</returns>
        IColumn FindColumn(string name);
    }
}
