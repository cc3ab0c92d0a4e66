/*
 * Base for queue message processors: each subclass gets the shared Service when constructed and
 * handles one raw message body in Execute.
 */
using log4net;

namespace AcombaService.SQS.Processors
{
    public abstract class SQSProcessor
    {
        protected readonly Service service;
        private readonly ILog LOG = LogManager.GetLogger(typeof(SQSProcessor));

        public SQSProcessor(Service service)
        {
            this.service = service;
        }

        public abstract void Execute(string body);
    }
}
