using LormeVexServer.Common;
using System.Runtime.Serialization;

namespace LormeVexServer.Sample.DynamicDataStoreEntity
{
    /// <summary>
    /// Provides a base class for entities persisted to the database using LormeVexServer.Data.Dynamic.DynamicDataStore. 
    /// </summary>
    public abstract class DynamicDataStoreEntity : FrameworkEntityStatusBase
    {
        /// <summary>
        /// Backs IsReadOnly in place of the base value; only CreateWritableClone and MakeReadOnly
        /// below write it.
        /// </summary>
        private bool _isReadOnly;

        /// <summary>
        /// New entities start with ID -1 (not yet stored), status Active and no previous status.
        /// </summary>
        protected DynamicDataStoreEntity()
            : base(-1, EntityStatus.Active, EntityStatus.None)
        {
        }

        /// <summary>
        /// Gets or sets the status of the entity.
        /// </summary>
        /// <value>The status of the entity.</value>
        [DataMember]
        public override EntityStatus Status
        {
            get
            {
                return base.Status;
            }
            set
            {
                // Assigning None stores Active instead, so Status never reads None after a set.
                base.Status = value == EntityStatus.None ? EntityStatus.Active : value;
            }
        }

        /// <summary>
        /// Gets or sets the previous status of the entity.
        /// </summary>
        /// <value>The previous status.</value>
        [DataMember]
        public override EntityStatus PreviousStatus
        {
            get
            {
                return base.PreviousStatus;
            }
            set
            {
                base.PreviousStatus = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return _isReadOnly; }
        }

        public override object CreateWritableClone()
        {
            DynamicDataStoreEntity result = (DynamicDataStoreEntity)base.CreateWritableClone();
            result._isReadOnly = false;
            return result;
        }

        public override void MakeReadOnly()
        {
            base.MakeReadOnly();
            _isReadOnly = true;
        }
    }
}
