/*
 * Address and phone fields shared by entities that carry a postal address; ShippingInfo extends
 * it. There are four phone slots (main, fax and two user slots), and each has a number, a
 * description and an extension, all as plain strings.
 */
namespace AcombaService.Model
{
    public class AddressedEntity : Clients.LabelableEntity
    {
        public string CareOf { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string PostalCode { get; set; }

        public string Province { get; set; }

        public string IsoCountry { get; set; }

        public string PhoneMain { get; set; }

        public string Fax { get; set; }

        public string PhoneUser1 { get; set; }

        public string PhoneUser2 { get; set; }

        public string PhoneMainDesc { get; set; }

        public string FaxDesc { get; set; }

        public string PhoneUser1Desc { get; set; }

        public string PhoneUser2Desc { get; set; }

        /// <summary>
        /// Extensions line up by slot with the numbers above; GetShippingInfo fills the main and
        /// fax extensions from the same phone-type index as their numbers.
        /// </summary>
        public string PhoneMainExt { get; set; }

        public string FaxExt { get; set; }

        public string PhoneUser1Ext { get; set; }

        public string PhoneUser2Ext { get; set; }

    }
}
