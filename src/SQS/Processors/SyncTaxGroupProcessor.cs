/*
 * Runs the shared sync flow, streaming entities from the tax group DAO.
 */
using AcombaService.DAO;
using log4net;
using Utilities.SQS.Requests;
using static log4net.LogManager;

namespace AcombaService.SQS.Processors
{
    public class SyncTaxGroupProcessor : SyncProcessor
    {
        private readonly ILog LOG = GetLogger(typeof(SyncTaxGroupProcessor));

        public SyncTaxGroupProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => TaxGroupDAO.Instance;
    }
}
