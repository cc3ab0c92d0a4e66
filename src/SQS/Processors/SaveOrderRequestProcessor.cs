/*
 * Saves orders from queued messages through the hooks of SaveTransactionProcessor, and can turn a
 * saved order straight into an invoice. A new order gets a blank card and key and a reserved
 * number before AddCard. An existing one is found by number, reserved, checked for an unchanged
 * client and stored with ModifyOrder. The invoiced quantity reported is 0 and no project line is
 * written. After a successful save with CreateInvoice set, OrderToInvoiceProcessor runs in an
 * Acomba session.
 */
using System;
using System.Collections.Generic;
using log4net;
using AcombaService.DAO;
using AcombaService.Exceptions;
using AcombaService.Model.Transactions;
using AcombaService.SDK;
using AcoSDK;
using AcombaService.Requests;
using AcombaService.Responses;
using Utilities;
using SaveOrderRequest = AcombaService.Requests.SaveOrderRequest;
using SaveOrderResponse = AcombaService.Responses.SaveOrderResponse;
using SaveTransactionRequest = AcombaService.Requests.SaveTransactionRequest;
using SaveTransactionResponse = AcombaService.Responses.SaveTransactionResponse;

namespace AcombaService.SQS.Processors
{
    public class SaveOrderRequestProcessor : SaveTransactionProcessor
    {
        private readonly static  ILog LOG = LogManager.GetLogger(typeof(SaveOrderRequestProcessor));

        public SaveOrderRequestProcessor(Service service) : base(service)
        {
        }

        protected override SaveTransactionRequest GetRequest(string body)
        {
            return JSonConverter.ConvertJSonToObject<SaveOrderRequest>(body);
        }

        protected override SaveTransactionResponse CreateResponse(SaveTransactionRequest request)
        {
            // Besides the transaction codes, the response keeps the Cp and the number the request
            // asked for.
            return new SaveOrderResponse()
            {
                TxCode = request.TxCode,
                TxId = request.TxId,
                CpFromRequest = request.Transaction.Cp,
                NumberFromRequest = request.Transaction.Number
            };
        }

        protected override InvoicingType GetInvoicingType()
        {
            return InvoicingType.ITp_Order;
        }

        protected override void AfterSave(SaveTransactionRequest request, SaveTransactionResponse response)
        {
            var saveOrderRequest = (SaveOrderRequest) request;
            // Invoicing is skipped when the save failed or when the request did not ask for it.
            if (response.Exception != null)
                return;

            if (!saveOrderRequest.CreateInvoice)
                return;

            // DoInAcomba reads these exact keys and casts them to the order request and response
            // types.
            var data = new Dictionary<string, object>
                       {
                           {"request", request}, 
                           {"response", response},
                       };
            

            SDKWrapper.Instance.ExecuteInAcombaSession(OrderToInvoiceProcessor.Instance, data);
        }

        protected override void SetProject(ITransaction transaction, SaveTransactionRequest request, Customer customer)
        {
        }

        protected override InvoicingLineType GetInvoicingLineType()
        {
            return InvoicingLineType.IL_Order;
        }

        /// <summary>
        /// Orders are stored with nothing invoiced; OrderToInvoiceProcessor later sets the invoiced
        /// quantity to the ordered quantity.
        /// </summary>
        protected override double GetInvoicedQuantity(TransactionItem item)
        {
            return 0;
        }

        protected override int Save(ITransaction transaction, SaveTransactionRequest request)
        {
            // An order counts as new only when it has no Cp and a blank number. Anything else
            // modifies the order GetTransaction found by number and reserved.
            var isNew = request.Transaction.Cp == 0 && string.IsNullOrWhiteSpace(request.Transaction.Number);

            // The PKey fields take the card's invoice type and receivable offset before any number
            // is reserved.
            transaction.PKey_InInvoiceType = (int)transaction.InInvoiceType;
            transaction.PKey_InReceivable = transaction.InReceivableOffset;

            if (isNew)
            {
                var retNum = transaction.ReserveCardNumber();
                if (retNum != AcombaStatus.SUCCESS)
                {
                    throw new Exception(string.Format("Unable to reserve card number: {0}", SDKWrapper.Instance.GetErrorMessage(retNum)));
                }
            }

            // The key's invoice number is copied onto the card for both new and existing orders.
            transaction.InInvoiceNumber = transaction.PKey_InInvoiceNumber;
            // An existing order is rewritten at the card position that GetTransaction reserved.
            return isNew ? transaction.AddCard() : transaction.ModifyOrder(transaction.CardPos, true);
        }

        protected override ITransaction GetTransaction(SaveTransactionRequest saveTransactionRequest)
        {
            var request = (SaveOrderRequest) saveTransactionRequest;
            var transaction = base.GetTransaction(request);

            if (request.IsNew())
            {
                // A new order starts with no key number, key type 0 and a blanked card and key, so
                // Save can reserve a fresh number.
                transaction.PKey_InInvoiceNumber = null;
                transaction.PKey_InInvoiceType = 0;
                transaction.BlankCard();
                transaction.BlankKey();
                
            }
            else
            {
                var cardPos = OrderDAO.Instance.GetCardPosForNumber(request.Transaction.Number);
                // A card position of 0 means no order has that number; the localized message is
                // logged before OrderNotFoundException is thrown.
                if (cardPos == 0)
                {
                    LOG.Error(string.Format ("{0} {1}.", I18n.Get("orderNotFound"), request.Transaction.Number));
                    throw new OrderNotFoundException(request.Transaction.Number);
                }

                LOG.Info(string.Format("Transaction found with cp : {0} and type = {1} and transaction type = {2}",
                        cardPos, transaction.InInvoiceType, transaction.InTransactionType));

                var ret = transaction.ReserveCard(cardPos);
                if (ret != AcombaStatus.SUCCESS)
                    throw new Exception(string.Format("Error: {0}", SDKWrapper.Instance.GetErrorMessage(ret)));


                // Client modification not allowed
                if (request.Transaction.Client == null || request.Transaction.Client.Cp != transaction.InCustomerSupplierCP)
                {
                    // A missing client or a different client position ends the update, and the
                    // reservation is released before the exception is thrown.
                    transaction.FreeCard();
                    throw new OrderIllegalClientUpdateException();
                }
                
                // Item fields are cleared only after the client check passes, on the card reserved
                // above.
                this.ClearItemFields(transaction, 0);
            }
            

            return transaction;
        }
    }
}
