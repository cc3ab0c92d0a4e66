/*
 * Reads Acomba order records through AcoSDK invoicing cards and streams them to an SQS response
 * queue as batches of ImportOrderResponse. A single shared instance serves three jobs: lookups by
 * card position, order-number lookups that return a card position, and the streaming entry point.
 * StreamToProgression chooses between exact lookups of the requested order numbers and a full
 * forward scan filtered by date range. Both strategies wrap each order, or the error raised while
 * building it, in its own response. Responses are buffered, sent whenever BATCH_SIZE is reached,
 * and the remainder goes out in a final send.
 */
using AcombaService.Exceptions;
using AcombaService.Model.Transactions;
using AcombaService.Requests;
using AcombaService.Responses;
using AcombaService.SDK;
using AcoSDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class OrderDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(OrderDAO));
        /// <summary>
        /// Created lazily on the first read of Instance; the private constructor leaves that
        /// property as the only way to obtain one.
        /// </summary>
        private static OrderDAO instance = null;
        public static OrderDAO Instance
        {
            get
            {
                if (instance == null)
                    instance = new OrderDAO();
                return instance;
            }
        }

        private OrderDAO()
        { }

        public override object GetAcombaEntityByCp(int cp)
        {
            // CP 0 means no invoicing card and returns null without a read.
            if (cp == 0) return null;
            var invoicing = new AcoSDK.Invoicing();
            int status = invoicing.GetCard(cp);
            // Only SUCCESS returns the loaded card; NOT_FOUND gives null after a warning, and any
            // other status throws with the localized "error" prefix and the SDK's message.
            if (status == AcombaStatus.SUCCESS)
            {
                return invoicing;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Invoicing with CP : {cp} not found");
                return null;
            }
            throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(status));
        }

        protected override int GetUnique(object acombaEntity)
        {
            // Expects an entity returned by GetAcombaEntityByCp; any other type fails the cast.
            return ((AcoSDK.Invoicing)acombaEntity).InUnique;
        }

        public int GetCardPosForNumber(string number)
        {

            // Null, empty or whitespace numbers yield 0, the same value returned for "not found",
            // which GetAcombaEntityByCp treats as no card.
            if (string.IsNullOrWhiteSpace(number))
                return 0;

            var acombaInvoicing = new AcoSDK.Invoicing();

            // BlankKey clears the key fields before only type and number are set, so leftover key
            // values don't steer SearchKey on index 1.
            acombaInvoicing.BlankKey();
            acombaInvoicing.Key_InInvoiceType = AcoSDK.InvoicingType.ITp_Order;
            acombaInvoicing.Key_InInvoiceNumber = number;
            int nRC = acombaInvoicing.SearchKey(1, true);
            // SearchKey can stop on a neighbouring key, so the number read back must equal the
            // requested one exactly before its card position is used.
            if (nRC == AcombaStatus.SUCCESS && acombaInvoicing.Key_InInvoiceNumber == number)
            {
                // Order is found : GET ITS CARD POSITION
                int cp = acombaInvoicing.CardPos;
                LOG.Debug(string.Format("SearchKey - Order # {0} found. CP = {1}", number, cp));
                return cp;
            }
            else
            {
                LOG.Error(string.Format("Error reading order : {0}. [{1}]", number, SDKWrapper.Instance.GetErrorMessage(nRC)));

                // The fallback walks index 1 backwards from the last key, checking both number and
                // order type on each record; the match nearest the end wins, and 0 is returned
                // once PrevKey stops succeeding.
                nRC = acombaInvoicing.LastKey(1, true);
                while (nRC == AcombaStatus.SUCCESS)
                {
                    if (number.Equals(acombaInvoicing.Key_InInvoiceNumber) && acombaInvoicing.InInvoiceType == AcoSDK.InvoicingType.ITp_Order)
                    {
                        LOG.Info(string.Format("Order # {0} found. CP = {1}", number, acombaInvoicing.CardPos));
                        return acombaInvoicing.CardPos;
                    }

                    nRC = acombaInvoicing.PrevKey(1, true);
                }

                LOG.Info(string.Format("Order # {0} NOT FOUND !", number));
            }

            return 0;
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            // Based on number of order numbers to sync, 2 different strategies
            ImportOrdersRequest request = (ImportOrdersRequest)syncRequest;
            // A null request or a null or empty Numbers list falls through to the date-range
            // strategy.
            if (request?.Numbers?.Count > 0)
            {
                return StreamToProgressionFromNumbers(request);
            }
            else
            {
                return StreamToProgressionFromDateRange(request);
            }
        }

        private int StreamToProgressionFromDateRange(ImportOrdersRequest request)
        {
            LOG.Info(string.Format("StreamToProgressionFromDateRange : {0} {1}", request.From, request.To));

            int count = 0;
            var responses = new List<object>();
            // One Transaction object is reused for every order built during the scan.
            var acombaTransaction = new AcoSDK.Transaction();
            var acombaInvoicing = new AcoSDK.Invoicing();

            try
            {
                // Every invoicing record on index 1 is read from the first key on, and the date
                // and type filter is applied in memory, so cost grows with the whole file rather
                // than the range.
                int nRC = acombaInvoicing.FirstKey(1, true);
                while (nRC == AcombaStatus.SUCCESS)
                {
                    LOG.Debug($"Order : {acombaInvoicing.Key_InInvoiceNumber} {acombaInvoicing.InDate}");

                    // Both bounds are inclusive: a record dated exactly on From or To is kept.
                    if (acombaInvoicing.InDate.CompareTo(request.GetFromDate()) >= 0
                        && acombaInvoicing.InDate.CompareTo(request.GetToDate()) <= 0
                        && acombaInvoicing.InInvoiceType == InvoicingType.ITp_Order)
                    {
                        // Create Response
                        ImportOrderResponse response = new ImportOrderResponse(acombaInvoicing.InInvoiceNumber);
                        try
                        {
                            LOG.Info($"Order : {acombaInvoicing.Key_InInvoiceNumber} found");

                            Order order = Order.CreateFromAcomba(acombaTransaction, acombaInvoicing, request.Lang);
                            if (order != null)
                            {
                                // Only non-null orders are counted, while a response is queued for
                                // every matching record, including failed ones.
                                count++;
                            }
                            response.Order = order;

                        }
                        catch (Exception e)
                        {
                            LOG.Error(acombaTransaction.ToString(), e);
                            response.SetException(e);
                        }
                        responses.Add(response);
                        // With a batch size of 2 and five matches, sends happen after the 2nd and
                        // 4th responses, and the fifth goes out in the final send after the loop.
                        if (responses.Count == BATCH_SIZE)
                        {
                            SQSSender.Instance.SendEntities(request.ResponseQueueUrl, responses);
                            responses.Clear();
                        }
                    }

                    nRC = acombaInvoicing.NextKey(1, true);
                }
                // Sends whatever is left after the scan, which may be an empty list.
                SQSSender.Instance.SendEntities(request.ResponseQueueUrl, responses);

            }
            catch (Exception e)
            {
                // A failure outside a single order's build, such as a send or key read, is logged
                // and rethrown; batches already sent stay sent.
                LOG.Error(acombaTransaction.ToString(), e);
                throw;
            }
            return count;
        }

        private int StreamToProgressionFromNumbers(ImportOrdersRequest request)
        {
            LOG.Info($"GetOrders : {string.Join(",", request.Numbers)}");

            int count = 0;
            var responses = new List<object>();

            foreach (var number in request.Numbers)
            {
                // count rises for every requested number, found or not, so the return value is the
                // number of responses produced.
                count++;
                var acombaResponse = new ImportOrderResponse(number);
                // Each number gets its own Transaction and Invoicing objects.
                var acombaTransaction = new AcoSDK.Transaction();
                #region GET ORDER
                var acombaInvoicing = new AcoSDK.Invoicing();
                acombaInvoicing.Key_InInvoiceType = AcoSDK.InvoicingType.ITp_Order;
                acombaInvoicing.Key_InInvoiceNumber = number;
                try
                {
                    // FindKey is an exact lookup on order type and number over index 1.
                    int nRC = acombaInvoicing.FindKey(1, true);

                    if (nRC == AcombaStatus.SUCCESS)
                    {
                        // Order has been found
                        LOG.Info($"Order : {acombaInvoicing.Key_InInvoiceNumber} found");
                        acombaResponse.Order = Order.CreateFromAcomba(acombaTransaction, acombaInvoicing, request.Lang);
                    }
                    else
                    {
                        // Both failure kinds are caught just below and recorded in this number's
                        // response, so the loop moves on to the next number.
                        if (nRC == AcombaStatus.NOT_FOUND)
                        {
                            throw new OrderNotFoundException();
                        }
                        else
                        {
                            LOG.Error(SDKWrapper.Instance.GetErrorMessage(nRC));
                            throw new Exception(SDKWrapper.Instance.GetErrorMessage(nRC));
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Error(acombaTransaction.ToString(), e);
                    acombaResponse.SetException(e);
                }
                #endregion
                responses.Add(acombaResponse);
                // Flushes on a full batch or on the last number; duplicate numbers are each
                // processed and counted.
                if (responses.Count == BATCH_SIZE || count == request.Numbers.Count)
                {
                    SQSSender.Instance.SendEntities(request.ResponseQueueUrl, responses);
                    responses.Clear();
                }
            }



            // The last number already triggered a flush, so the buffer is empty here.
            SQSSender.Instance.SendEntities(request.ResponseQueueUrl, responses);
            return count;
        }


    }
}
