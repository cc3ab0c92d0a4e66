namespace AcombaService.Requests
{
    public class SaveOrderRequest : SaveTransactionRequest
    {

        /// <summary>
        /// Tells whether an invoice should be created when saving the order.
        /// </summary>
        public bool CreateInvoice { get; set; }
    }
}
