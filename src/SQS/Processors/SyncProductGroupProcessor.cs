/*
 * Runs the shared sync flow, streaming entities from the product group DAO.
 */
using AcombaService.DAO;
using log4net;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncProductGroupProcessor : SyncProcessor
    {
        private readonly ILog LOG = LogManager.GetLogger(typeof(SyncProductGroupProcessor));

        public SyncProductGroupProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => ProductGroupDAO.Instance;
    }
}
