/*
 * Base for registry records that binds each item to one ITDUpdaterRegistry, which the subclasses
 * use for lazy lookups, and gives insert, update and delete checks that allow everything by
 * default.
 */
using Briredex.Updater.Common.Exceptions;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public abstract class DataModelItem
    {
        protected ITDUpdaterRegistry _dbModel;

        /// <summary>
        /// The first non-null model is kept. Passing the same model again does nothing, while any
        /// other model, null included, throws once an owner is set.
        /// </summary>
        internal void SetOwnership(ITDUpdaterRegistry dbModel)
        {
            if (this._dbModel == null)
            {
                this._dbModel = dbModel;
                return;
            }
            else if (this._dbModel != dbModel)
            {
                throw new DataModelOwnershipException("This object was created with or added to another data model instance and cannot be used with the current data model instance");
            }
        }

        internal virtual bool CanInsertOrUpdate()
        { return true; }

        internal virtual bool CanDelete()
        { return true; }
    }
}
