using System.Collections;

namespace Evdanix.Common.DBReflector.DataAccess
{
    /// <summary>
    /// Used to specify how database objects should be created in the target database
    /// </summary>
    public enum DBCreateOptions
    {
        /// <summary>
        /// The DBObject will only be created if it does not exist
        /// </summary>
        CreateNonExisting,

        /// <summary>
        /// The DBObject will only be created if it does not exist or the
        /// source is newer than what is already in the database
        /// </summary>
        CreateNewer,

        /// <summary>
        /// The database object will ALWAYS be re created in the database
        /// this could be a very DANGEROUS setting
        /// </summary>
        CreateAlways,

        /// <summary>
        /// Never create the database object
        /// </summary>
        NeverCreate,

        /// <summary>
        /// Used to specify that there was never any options specified
        /// </summary>
        Undefined
    }

    /// <summary>
    /// The IDBObjectCreator interface allows callers of DBReflector to create database objects
    /// </summary>
    public interface IDBObjectCreator
    {
        /// <summary>
        /// This method will create the specified db object with the specified options
        /// </summary>
        /// <param name="obj">
        /// The database object that is to be created
        /// </param>
        /// <param name="options">
        /// A DBCreateOptions that is to be used as definition creation options
        /// </param>
        void CreateDBObject(IDBObject obj, DBCreateOptions options);

        /// <summary>
        /// This method will create the specified db objects with the desired options
        /// </summary>
        /// <param name="objects">
        /// IList of IDBObjects
        /// </param>
        /// <param name="options">
        /// A DBCreateOptions that is to be used as definition creation options
        /// </param>
        void CreateDBObjects(IList objects, DBCreateOptions options);
        /// <summary>
        /// Unlike the IList overload, this takes no separate DBCreateOptions argument.
        /// </summary>
        void CreateDBObjects(DBObjectCreateCollection objects);
    }
}
