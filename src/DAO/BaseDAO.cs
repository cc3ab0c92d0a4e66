/*
 * Abstract base for lookups that fetch an SDK record by Cp, with subclasses supplying the fetch
 * and the record's unique value. GetAcombaEntityByCpAndUnique combines the two to check a stored
 * reference against the live record.
 */
using AcombaService.SDK;
using AcombaService.Model;
using AcoSDK;

namespace AcombaService.DAO
{
    public abstract class BaseDAO
    {
        protected static readonly int BATCH_SIZE = 10;

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(BaseDAO));

        public abstract object GetAcombaEntityByCp(int cp);

        protected abstract int GetUnique(object acombaEntity);

        public object GetAcombaEntityByCpAndUnique(BaseEntity entityRef)
        {
            if (entityRef == null) return null;

            object entity = GetAcombaEntityByCp(entityRef.Cp);

            // The unique check runs only when both the record exists and the reference's Unique is
            // above zero, so a reference with Unique 0 resolves by Cp alone; a mismatch logs a
            // warning and yields null.
            if (entity != null && entityRef.Unique > 0)
            {
                if (entityRef.Unique != GetUnique(entity))
                {
                    LOG.Warn(string.Format("CP : {0} not found", entityRef.Cp));
                    return null;
                }
            }

            return entity;
        }
    }
}
