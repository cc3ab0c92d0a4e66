/*
 * Runs the shared sync flow with the client DAO as the source of the streamed entities.
 */
using AcombaService.DAO;
using Utilities.Responses;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncClientProcessor : SyncProcessor
    {
        public SyncClientProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => ClientDAO.Instance;
    }
}
