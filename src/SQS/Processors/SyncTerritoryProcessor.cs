/*
 * Runs the shared sync flow with the territory DAO.
 */
using AcombaService.DAO;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncTerritoryProcessor : SyncProcessor
    {
        public SyncTerritoryProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => TerritoryDAO.Instance;
    }
}
