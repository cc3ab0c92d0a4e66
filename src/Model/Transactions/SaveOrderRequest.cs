/*
 * Order save request that adds one boolean, CreateInvoice, to the shared fields.
 */
namespace AcombaService.Model.Transactions
{
    public class SaveOrderRequest : SaveTransactionRequest
    {
        public bool CreateInvoice { get; set; }
    }
}
