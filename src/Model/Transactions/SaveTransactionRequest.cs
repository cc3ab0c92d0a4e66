/*
 * Abstract base for transaction save requests, extended by CreateInvoiceRequest and
 * SaveOrderRequest, carrying the transaction with its TxId and TxCode.
 */
using System.Collections.Generic;
using Utilities.SQS.Requests;

namespace AcombaService.Model.Transactions
{
    public abstract class SaveTransactionRequest : BaseRequest
    {
        public Transaction Transaction { get; set; }

        public long TxId { get; set; }

        public string TxCode { get; set; }

        /// <summary>
        /// Unlike the response's list, this one is not created here and stays null unless set.
        /// </summary>
        public List<Message> Messages { get; set; }

        public int DefaultProductGroupNumber { get; set; }

        public bool UseInvoicedTo { get; set; }
    }
}
