/*
 * Invoice transaction type that adds no members to Transaction.
 */
namespace AcombaService.Model.Transactions.Invoices
{
    public class Invoice : Transaction
    {
    }
}
