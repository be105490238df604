/*
 * A serializable database object whose Type is always Procedure. Built with a
 * DBReflectorDataManager, it can refresh itself from the database; built without one, it carries
 * only what its caller assigns.
 */
using System;

using Evdanix.Common.DBReflector.DataAccess;

namespace Evdanix.Common.DBReflector
{
    [Serializable]
    public class StoredProcedure : AbstractDBObject
    {
        public StoredProcedure(DBReflectorDataManager helper)
            : base(helper)
        {
            
        }

        public StoredProcedure() : base()
        {
        }

        /// <summary>
        /// Sets the name and dates directly; DBObjectFactory then calls RefreshFromDB on the new
        /// object.
        /// </summary>
        public StoredProcedure(DBReflectorDataManager helper, string name, DateTime created, DateTime lastAltered)
            : base(helper)
        {
            this.Name = name;
            this.Created = created;
            this.LastAltered = lastAltered;
        }

        public override DBObjectType Type
        {
            get { return DBObjectType.Procedure; }
        }
    }
}
