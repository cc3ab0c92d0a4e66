/*
 * Result of saving a transaction: Cp, number, transaction id and code, client, and a message list
 * that the constructor starts empty, so callers can add to it without a null check.
 */
using System.Collections.Generic;
using AcombaService.Model;
using AcombaService.Model.Clients;
using Utilities.Responses;

namespace AcombaService.Responses
{
    public class SaveTransactionResponse : BaseResponse
    {
        public SaveTransactionResponse()
        {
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
