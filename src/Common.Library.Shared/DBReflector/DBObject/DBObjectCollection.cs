/*
 * Holds IDBObject items in a list built on CollectionBase. Add skips an item the list already
 * contains unless overwriting is requested. Merge builds a third collection from two others.
 * Duplicates are judged by the items' Equals, through the list's Contains.
 */
using System;
using System.Collections;

namespace Evdanix.Common.DBReflector
{
    public class DBObjectCollection : CollectionBase
    {

        #region Constructors
        public DBObjectCollection()
            : base()
        { }
        #endregion

        #region Public Properties
        public IDBObject this[int index]
        {
            get { return (IDBObject)List[index]; }
        }
        #endregion

        #region Public Methods

        public int Add(IDBObject dbObject)
        {
            return Add(dbObject, false);
        }

        /// <summary>
        /// When overwriting an item that is already present, the equal entry is removed and the new
        /// one is appended, so it moves to the end. Returns the new index, or -1 if the item was
        /// present and not overwritten. A null item passes both checks and is rejected by
        /// CollectionBase validation with ArgumentNullException.
        /// </summary>
        public int Add(IDBObject dbObject, bool overwriteExisting)
        {
            if (!this.Contains(dbObject) || overwriteExisting)
            {
                this.Remove(dbObject);
                return List.Add(dbObject);
            }
            return -1;
        }

        public bool Contains(IDBObject dbObject)
        {
            return List.Contains(dbObject);
        }

        public new int Count
        {
            get { return List.Count; }
        }

        public int IndexOf(IDBObject dbObject)
        {
            return List.IndexOf(dbObject);
        }

        public void Insert(int index, object value)
        {
            List.Insert(index, value);
        }

        public void Remove(IDBObject dbObject)
        {
            // The Contains check makes removing an absent item do nothing; CollectionBase's own
            // Remove would throw ArgumentException.
            if (Contains(dbObject))
            {
                List.Remove(dbObject);
            }
        }

        public void RemoveAt(int index)
        {
            List.RemoveAt(index);
        }

        public new void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// Both inputs stay unchanged. Items from second that equal one already taken from first
        /// are skipped, so first's entry wins: {A,B} merged with {B,C} gives {A,B,C}.
        /// </summary>
        public static DBObjectCollection Merge(DBObjectCollection first, DBObjectCollection second)
        {
            DBObjectCollection col = new DBObjectCollection();
            foreach (IDBObject dbo in first)
            {
                col.Add(dbo);
            }
            foreach (IDBObject dbo in second)
            {
                col.Add(dbo);
            }
            return col;
        }
        #endregion
    }
}
