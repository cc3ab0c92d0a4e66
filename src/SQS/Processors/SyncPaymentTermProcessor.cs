/*
 * Runs the shared sync flow, streaming entities from the payment term DAO.
 */
using AcombaService.DAO;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncPaymentTermProcessor : SyncProcessor
    {
        public SyncPaymentTermProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => PaymentTermDAO.Instance;
    }
}
