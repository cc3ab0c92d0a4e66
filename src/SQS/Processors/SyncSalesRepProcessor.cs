/*
 * Runs the shared sync flow with the sales rep DAO.
 */
using AcombaService.DAO;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncSalesRepProcessor : SyncProcessor
    {
        public SyncSalesRepProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => SalesRepDAO.Instance;
    }
}
