/*
 * A table object whose columns load lazily. The first read of Columns while the field is null asks
 * the data helper's PopulateColumns to fill this table. FindColumn searches those columns by name,
 * ignoring case.
 */
using System;

using Evdanix.Common.DBReflector.DataAccess;
using Evdanix.Common.DBReflector.Collections;

namespace Evdanix.Common.DBReflector
{
    [Serializable]
    public class Table : AbstractDBObject, ITable
    {

        #region Member vars
        ColumnCollection columns;
        #endregion       

        #region Constructors
        public Table()
        {
            columns = null;
        }

        public Table(string name)
            : this()
        {
            Name = name;
        }

        public Table(string name, IDBObjetDataHelper helper)
            : this(name)
        {
            this.DBObjectHelper = helper;
        }
        #endregion 

        #region Properties
        public override DBObjectType Type
        {
            get { return DBObjectType.Table; }
        }

        public ColumnCollection Columns
        {
            get
            {
                // With no helper, or when PopulateColumns leaves the field null, the getter
                // returns null, and every later read tries the load again.
                if (columns == null && this.DBObjectHelper != null)
                {
                    this.DBObjectHelper.PopulateColumns(this);
                }
                return columns;
            }
            // Setting null makes the next read load the columns again through the helper.
            set { columns = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the first non-null column whose name matches ignoring case, so "orderid" finds
        /// "OrderId". A null or empty collection gives null.
        /// </summary>
        public IColumn FindColumn(string name)
        {
            if (Columns == null || Columns.Count <=0)
            {
                return null;
            }

            foreach (IColumn col in this.Columns)
            {
                if (col != null)
                {
                    if (string.Compare(col.Name, name, true) == 0)
                    {
                        return col;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
