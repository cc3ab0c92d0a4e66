/*
 * A ship-to address entity that adds a recipient name.
 */
namespace AcombaService.Model.Transactions
{
    public class ShippingInfo : AddressedEntity
    {
        public string Name { get; set; }

    }
}
