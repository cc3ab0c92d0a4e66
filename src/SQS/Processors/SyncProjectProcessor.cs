/*
 * Runs the shared sync flow with the project DAO.
 */
using AcombaService.DAO;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class SyncProjectProcessor : SyncProcessor
    {
        public SyncProjectProcessor(Service service) : base(service) { }

        protected override DAOStreaming GetDao() => ProjectDAO.Instance;
    }
}
