/*
 * Handles a queued sync request. It parses the JSON body, sets the request language and, inside an
 * SDK session, has the subclass's DAO stream the entities. It then sends a completion message with
 * the returned count to the response queue. Any failure after parsing is logged and sent back as
 * an error response tagged with the job status id.
 */
using System;
using AcombaService.DAO;
using AcombaService.SDK;
using log4net;
using Utilities;
using Utilities.Responses;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.SQS.Processors
{
    public abstract class SyncProcessor : SQSProcessor
    {
        private readonly ILog LOG = LogManager.GetLogger(typeof(SyncProcessor));

        protected SyncProcessor(Service service) : base(service) { }

        public override void Execute(string body)
        {
            // Parsing happens outside the try, so a malformed body throws to the caller and no
            // response is sent.
            SyncRequest syncRequest = (SyncRequest)GetRequestFromJson(body);
            try
            {
                I18n.Lang = syncRequest.Lang;
                int count = SendEntitiesToProgression(syncRequest);
                SQSSender.Instance.SendCompleted(syncRequest.ResponseQueueUrl, count);
            }
            catch(Exception e)
            {
                LOG.Error("Error processing request.", e);
                SQSSender.Instance.SendResponse(syncRequest.ResponseQueueUrl, new BaseResponse(e), syncRequest.JobStatusId);
            }
        }

        protected abstract DAOStreaming GetDao();

        protected virtual BaseRequest GetRequestFromJson(string json)
        {
            return JSonConverter.ConvertJSonToObject<SyncRequest>(json);
        }

        private int SendEntitiesToProgression(SyncRequest request)
        {
            // The session callback returns the DAO's stream result, which is cast to int and
            // reported as the count.
            return (int)SDKWrapper.Instance.ExecuteInAcombaSession(new EntitiesStreamer(GetDao(), request), null);
        }

        private class EntitiesStreamer : AcombaSessionTemplateCallback
        {
            private readonly SyncRequest syncRequest;
            private readonly DAOStreaming dao;

            public EntitiesStreamer(DAOStreaming dao, SyncRequest syncRequest)
            {
                this.syncRequest = syncRequest;
                this.dao = dao;
            }

            public object DoInAcomba(System.Collections.Generic.Dictionary<string, object> data)
            {
                return dao.StreamToProgression(syncRequest);
            }
        }
    }
}
