/*
 * Runs the shared sync flow, streaming entities from the tax exception DAO instead of another
 * source.
 */
using AcombaService.DAO;
using log4net;
using Utilities.Responses;
using Utilities.SQS;
using Utilities.SQS.Requests;
using static log4net.LogManager;

namespace AcombaService.SQS.Processors
{
    public class SyncTaxExceptionProcessor : SyncProcessor
    {
        private readonly ILog LOG = GetLogger(typeof(SyncTaxExceptionProcessor));

        public SyncTaxExceptionProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => TaxExceptionDAO.Instance;
    }
}
