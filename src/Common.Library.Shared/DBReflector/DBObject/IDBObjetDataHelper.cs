using System;

namespace Evdanix.Common.DBReflector
{
    ///<summary>
    /// This the interface that should be used to retrieve and populate data in the DBOjbects
    ///</summary>
    public interface IDBObjetDataHelper
    {
        /// <summary>
        /// This method will populate this IDBObject with its definition from the database
        /// </summary>
        void PopulateDefinition(IDBObject dbObject);

        /// <summary>
        /// This method will populate this IDBObject with its id
        /// </summary>
        int PopulateId(IDBObject doObject);

        ///<summary>
        /// Pupulate the creation date of the DBObject
        ///</summary>
        /// <exception cref="DBReflectorException">will be thrown in the event that something goes wrong</exception>
        void PopulateCreated(IDBObject dbObject);

        ///<summary>
        /// Pupulate the last altered date of the DBObject
        ///</summary>
        /// <exception cref="DBReflectorException">will be thrown in the event that something goes wrong</exception>
        void PopulateLastAltered(IDBObject dbObject);

        /// <summary>
        /// This method will populate the Columns property in the passed in object
        /// </summary>
        /// <exception cref="ApplicationException">If the object does not have the Columns property, if for rowVersion</exception>
        void PopulateColumns(ITable table);
    }
}
