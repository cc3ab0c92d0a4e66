using System.Collections.Generic;
using AcombaService.Model;
using AcombaService.Model.Transactions;
using Utilities.SQS.Requests;

namespace AcombaService.Requests
{
    public abstract class SaveTransactionRequest : BaseRequest
    {
        public Transaction Transaction { get; set; }

        public long TxId { get; set; }
        public string TxCode { get; set; }
        public List<Message> Messages { get; set; }

        public int DefaultProductGroupNumber { get; set; }

        /// <summary>
        /// Tells whether the client's invoice should be used instead of using its shipping information.
        /// </summary>
        public bool UseInvoicedTo { get; set; }

        /// <summary>
        /// A transaction counts as new only when it has no card position and a blank number; it
        /// throws if Transaction is null.
        /// </summary>
        public bool IsNew()
        {
            return Transaction.Cp == 0 && string.IsNullOrWhiteSpace(Transaction.Number);
        }
    }
}
