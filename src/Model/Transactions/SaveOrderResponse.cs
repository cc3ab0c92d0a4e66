/*
 * Order save response that pairs InvoiceCP and InvoiceNumber with the base Cp and Number.
 */
namespace AcombaService.Model.Transactions
{
    public class SaveOrderResponse : SaveTransactionResponse
    {
        public int InvoiceCP { get; set; }
        public string InvoiceNumber { get; set; }
    }
}
