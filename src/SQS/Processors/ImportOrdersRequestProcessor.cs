/*
 * Lets SyncProcessor handle import-orders messages by parsing the JSON body as an
 * ImportOrdersRequest and using the shared OrderDAO instance as the streaming source.
 */
using AcombaService.DAO;
using AcombaService.Requests;
using Utilities;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public class ImportOrdersRequestProcessor : SyncProcessor
    {
        public ImportOrdersRequestProcessor(Service service) : base(service)
        {
        }

        protected override DAOStreaming GetDao()
        {
            return OrderDAO.Instance;
        }

        protected override BaseRequest GetRequestFromJson(string json)
        {
            return JSonConverter.ConvertJSonToObject<ImportOrdersRequest>(json);
        }
    }
}
