/*
 * Response to invoice creation, with no fields beyond SaveTransactionResponse's.
 */
using AcombaService.Model.Transactions;

namespace AcombaService.Model.Transactions.Invoices
{
    public class CreateInvoiceResponse : SaveTransactionResponse
    {
        
    }
}
