/*
 * Runs the shared sync flow, streaming entities from the product DAO.
 */
using AcombaService.DAO;
using log4net;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncProductProcessor : SyncProcessor
    {
        private readonly ILog LOG = LogManager.GetLogger(typeof(SyncProductProcessor));

        public SyncProductProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => ProductDAO.Instance;
    }
}
