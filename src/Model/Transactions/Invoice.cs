/*
 * An invoice adds nothing to the base transaction's fields.
 */
namespace AcombaService.Model.Transactions
{
    public class Invoice : Transaction
    {
    }
}
