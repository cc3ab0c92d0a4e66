/*
 * Looks up discount records through the SDK by description and finds the lowest unused discount
 * number. Card-position lookup and the unique value are not supported and throw
 * NotSupportedException.
 */
using System;
using AcoSDK;
using log4net;
using AcombaService.SDK;

namespace AcombaService.DAO
{
    public class DiscountDAO : BaseDAO
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DiscountDAO));
        private static DiscountDAO instance = null;

        private DiscountDAO()
        {
        }

        public static DiscountDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DiscountDAO();
                }
                return instance;
            }
        }

        public override object GetAcombaEntityByCp(int cp)
        {
            throw new NotSupportedException();
        }

        protected override int GetUnique(object acombaEntity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scans every discount in key-1 order and returns the first whose description equals
        /// search exactly, case included. Returns null when none matches or there are no records. A
        /// null search throws as soon as a record is reached.
        /// </summary>
        public Discount GetDiscountByDescription(string search)
        {
            Discount discount = new Discount();

            discount.BlankKey();
            int rCode = discount.FirstKey(1, true);
            while (rCode == AcombaStatus.SUCCESS)
            {
                if (search.Equals(discount.DiDescription))
                {
                    return discount;
                }
                rCode = discount.NextKey(1, true);
            }
            LOG.Info(string.Format("Discount ${0} NOT found", search));
            return null;
        }

        /// <summary>
        /// Returns the lowest free number from 1 upward; with 1, 2 and 4 in use it returns 3. Any
        /// status but found or not found throws.
        /// </summary>
        public int GetNextDiscountNumber()
        {
            int next = 1;
            while (true)
            {
                // Each probe uses a fresh record that is set only to the number being tried and is
                // then looked up with FindKey on key 1.
                Discount d = new Discount();
                d.PKey_DiNumber = next;
                int status = d.FindKey(1, false);
                if (status == AcombaStatus.NOT_FOUND)
                {
                    LOG.Info(string.Format("Next discount number: ${0}", next));
                    return next;
                }
                if (status != AcombaStatus.SUCCESS)
                    throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
                next++;
            }
        }
    }
}
