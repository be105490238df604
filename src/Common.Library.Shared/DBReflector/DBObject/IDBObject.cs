using System;
using System.Collections;

using Evdanix.Common.DBReflector.Collections;

namespace Evdanix.Common.DBReflector
{
    /// <summary>
    /// A database object whose values come either from the database through RefreshFromDB or from
    /// the caller, as when built from a definition.
    /// </summary>
    public interface IDBObject
    {

        #region properties --------------------------------------
        ///<summary>
        /// the id of this object
        ///</summary>
        int Id { get; set; }

        ///<summary>
        /// the DBObjectype of this object
        ///</summary>
        DBObjectType Type { get;}

        ///<summary>
        /// the name of this DBObject, can not be null
        ///</summary>
        string Name { get; set; }

        ///<summary>
        /// The description of this DB Object
        ///</summary>
        string Description { get; set; }
        #endregion

        #region Dates -------------------------------------------
        ///<summary>
        /// This is the date that this object was created
        ///</summary>
        DateTime Created { get; set; }

        ///<summary>
        /// This is the last date that this object was altered
        ///</summary>
        DateTime LastAltered { get; set; }
        #endregion

        #region Dependency --------------------------------------
        void AddDependsOn(IDBObject dbObj);

        void RemoveDependsOn(IDBObject dbObj);

        /// <summary>
        /// The list is untyped, while AddDependsOn and RemoveDependsOn take IDBObject, so entries
        /// added through the setter are not type-checked.
        /// </summary>
        IList DependsOn { get; set; }
        #endregion

        #region Definition --------------------------------------
        ///<summary>
        /// This is the text of the definition of this stored database object
        /// <b>should be the same text as that created by Enterprise Manager</b>
        ///</summary>
        string Definition { get; set; }
        #endregion

        #region Helper
        /// <summary>
        /// Table.Columns loads lazily only while this is set; objects built from a definition have
        /// none.
        /// </summary>
        IDBObjetDataHelper DBObjectHelper{get;set;}
        #endregion

        #region Methods -----------------------------------------
        /// <summary>
        /// This function will populate the database object with values
        /// from the database
        /// </summary>
        void RefreshFromDB();
        #endregion

        
    }
}
