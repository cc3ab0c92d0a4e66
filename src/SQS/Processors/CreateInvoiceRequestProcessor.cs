/*
 * Handles create-invoice messages by filling in the hooks of SaveTransactionProcessor. The JSON
 * body is read as a CreateInvoiceRequest, ITp_Invoice and IL_Invoice are reported as invoicing and
 * line types, the item's own quantity is the invoiced quantity, and the card is stored with
 * AddCard on a transaction whose card and key were blanked. The response echoes the request's
 * TxCode and TxId, and a customer's project is written as a posting line.
 */
using AcoSDK;
using AcombaService.Exceptions;
using AcombaService.Model.Transactions;
using AcombaService.Requests;
using AcombaService.Responses;
using Utilities.SQS.Requests;
using Utilities;
using SaveTransactionRequest = AcombaService.Requests.SaveTransactionRequest;
using SaveTransactionResponse = AcombaService.Responses.SaveTransactionResponse;

namespace AcombaService.SQS.Processors
{
    public class CreateInvoiceRequestProcessor : SaveTransactionProcessor
    {
        public CreateInvoiceRequestProcessor(Service service) : base(service)
        {
        }

        protected override SaveTransactionRequest GetRequest(string body)
        {
            return JSonConverter.ConvertJSonToObject<CreateInvoiceRequest>(body);
        }

        protected override SaveTransactionResponse CreateResponse(SaveTransactionRequest request)
        {
            return new CreateInvoiceResponse()
            {
                TxCode = request.TxCode, 
                TxId = request.TxId 
            };
        }

        protected override InvoicingType GetInvoicingType()
        {
            return InvoicingType.ITp_Invoice;
        }

        protected override void SetProject(ITransaction transaction, SaveTransactionRequest request, Customer customer)
        {
            // No project line is written when the customer's project position is 0, or its number
            // is blank or "0" after trimming, such as " 0 ".
            if (customer.CuProjectCP == 0 || string.IsNullOrWhiteSpace(customer.CuProjectNumber) || customer.CuProjectNumber.Trim().Equals("0"))
                return;

            // Line index 1 becomes a posting line with line number 0 holding the customer's
            // project number and position, and TANumLines grows by one to count it.
            transaction.set_ILType(1, InvoicingLineType.IL_Posting);
            transaction.set_ILLineNumber(1, 0);
            transaction.set_ILProjectNumber(1, customer.CuProjectNumber);
            transaction.set_ILProjectCP(1, customer.CuProjectCP);
            transaction.TANumLines++;
        }

        protected override InvoicingLineType GetInvoicingLineType()
        {
            return InvoicingLineType.IL_Invoice;
        }

        protected override double GetInvoicedQuantity(TransactionItem item)
        {
            return item.Quantity;
        }

        protected override int Save(ITransaction transaction, SaveTransactionRequest request)
        {
            return transaction.AddCard();
        }

        protected override ITransaction GetTransaction(SaveTransactionRequest request)
        {
            // The base transaction has both card and key blanked before Save calls AddCard on it.
            var transaction = base.GetTransaction(request);
            transaction.BlankCard();
            transaction.BlankKey();
            return transaction;
        }
    }
}
