/*
 * Result of saving a transaction, giving its Cp, Number, TxId, TxCode, messages and client, and
 * extended by invoice and order responses.
 */
using System.Collections.Generic;
using AcombaService.Model.Clients;
using Utilities.Responses;

namespace AcombaService.Model.Transactions
{
    public class SaveTransactionResponse : BaseResponse
    {
        public SaveTransactionResponse()
        {
            // Starting with an empty list lets callers add messages without first checking for
            // null.
            Messages = new List<Message>();
        }

        public int Cp { get; set; }

        public string Number { get; set; }

        public long TxId { get; set; }

        public string TxCode { get; set; }

        public List<Message> Messages { get; set; }

        public Client Client { get; set; }
    }
}
