/*
 * Reads customer payment-term records from the Acomba SDK as CustomerTerm objects, either one
 * record by card position or all records in key order for a sync. The single shared instance gives
 * BaseDAO its lookup and unique-id hooks. StreamToProgression converts each record to a
 * PaymentTerm model and sends the models in batches to the sync request's response queue.
 */
using AcoSDK;
using AcombaService.Model.Clients;
using AcombaService.SDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class PaymentTermDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PaymentTermDAO));

        /// <summary>
        /// Holds the one shared instance. It stays null until Instance is first read, and that
        /// first read creates it.
        /// </summary>
        private static PaymentTermDAO instance = null;

        private PaymentTermDAO() { }
        
        public static PaymentTermDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PaymentTermDAO();
                }
                return instance;
            }
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 is treated as "no record" and returns null without calling the
            // SDK.
            if (cp == 0) return null;
            CustomerTerm acoPaymentTerm = new CustomerTerm();

            int status = acoPaymentTerm.GetCard(cp);
            // NOT_FOUND falls through to return null without a log entry. Every other non-SUCCESS
            // status becomes an exception that carries the SDK's error message.
            if (status == AcombaStatus.SUCCESS)
            {
                return acoPaymentTerm;
            }
            else if (status != AcombaStatus.NOT_FOUND)
            {
                throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
            }
            return null;
        }

        protected override int GetUnique(Object acombaEntity)
        {
            // The cast throws InvalidCastException if the entity passed in is not a CustomerTerm.
            return ((CustomerTerm)acombaEntity).CTUnique;
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            CustomerTerm acoPaymentTerm = new CustomerTerm();
            int totalSend = 0;
            // Walks every record along key 1 in key order with no date filter. NextKey reloads the
            // same CustomerTerm, so each record is converted before advancing. Any status other
            // than SUCCESS ends the loop.
            int status = acoPaymentTerm.FirstKey(1, true);
            List<object> paymentTerms = new List<object>();
            while (status == AcombaStatus.SUCCESS)
            {
                totalSend ++;
                paymentTerms.Add(PaymentTerm.CreateFromAcomba(acoPaymentTerm));
                // Sends a batch as soon as it reaches BATCH_SIZE. For example, with a batch size
                // of 100, 250 records go out as 100, then 100, then a final 50 after the loop.
                if (paymentTerms.Count == BATCH_SIZE)
                {
                    SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, paymentTerms);
                    paymentTerms.Clear();
                }
                status = acoPaymentTerm.NextKey(1, true);
            }
            // Sends any remainder. With no records, nothing is sent and 0 is returned.
            if (paymentTerms.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, paymentTerms);
            return totalSend;
        }
    }
}
