/*
 * Reads sales representative records from the Acomba SDK, by card position or all in key order.
 * StreamToProgression converts every representative to a SalesRep model, regardless of sync mode,
 * and sends the models to the response queue in batches. The single shared instance also gives
 * BaseDAO its lookup and unique-id hooks.
 */
using AcoSDK;
using AcombaService.Model.Clients;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class SalesRepDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SalesRepDAO));

        /// <summary>
        /// Holds the one shared instance, created on the first read of Instance.
        /// </summary>
        private static SalesRepDAO instance = null;

        private SalesRepDAO() { }

        public static SalesRepDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SalesRepDAO();
                }
                return instance;
            }
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            AcoSDK.SalesRep acoSalesRep = new AcoSDK.SalesRep();
            int totalSend = 0;
            // Reads all representatives along key 1 with no date filter. The walk stops at the
            // first non-SUCCESS status.
            int status = acoSalesRep.FirstKey(1, true);
            List<object> salesReps = new List<object>();
            while (status == SDK.AcombaStatus.SUCCESS)
            {
                totalSend ++;
                salesReps.Add(Model.Clients.SalesRep.CreateFromAcomba(acoSalesRep));
                // Sends and clears the batch whenever it reaches BATCH_SIZE. Any remainder is sent
                // after the loop.
                if (salesReps.Count == BATCH_SIZE)
                {
                    SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, salesReps);
                    salesReps.Clear();
                }
                status = acoSalesRep.NextKey(1, true);
            }
            // Sends the final partial batch. With no records, nothing is sent and 0 is returned.
            if (salesReps.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, salesReps);
            return totalSend;
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null without an SDK call.
            if (cp == 0) return null;
            AcoSDK.SalesRep acoSalesRep = new AcoSDK.SalesRep();

            int status = acoSalesRep.GetCard(cp);
            // NOT_FOUND logs a warning and returns null, while any other failing status throws
            // with the SDK's message.
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoSalesRep;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"SalesRep with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.SalesRep.
            return ((AcoSDK.SalesRep)acombaEntity).SRUnique;
        }
    }
}
