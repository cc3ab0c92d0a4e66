/*
 * Request to create an invoice, taking every field from SaveTransactionRequest unchanged.
 */
namespace AcombaService.Model.Transactions.Invoices
{
    public class CreateInvoiceRequest: SaveTransactionRequest
    {
    }
}
