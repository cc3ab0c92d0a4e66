/*
 * Loads tax records from the Acomba SDK, either one by card position or all the taxes referenced
 * by a tax group. When resolving a group, the tax class used depends on the SDK version: Tax below
 * version 29 and Tax029 from 29 on. The single lookup and the unique-id hook always use the plain
 * Tax class.
 */
using AcoSDK;
using AcombaService.Model.Taxes;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;

namespace AcombaService.DAO
{
    public class TaxDAO : BaseDAO
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TaxDAO));

        /// <summary>
        /// Holds the one shared instance, created the first time Instance is read.
        /// </summary>
        private static TaxDAO instance = null;

        private TaxDAO() { }
        
        public static TaxDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TaxDAO();
                }
                return instance;
            }
        }

        public List<ITax> FetchTaxesFromTaxGroup(AcoSDK.TaxGroup taxGroup)
        {
            // The capacity is preset to the most taxes a group can hold.
            List<ITax> taxes = new List<ITax>(Model.Taxes.TaxGroup.MAX_TAXES);
            // A null group yields an empty list rather than an exception.
            if (taxGroup == null) return taxes;
            // Group slots are read from 1 up to MAX_TAXES, and each slot holds a card position.
            // The first 0 ends the scan. For example, slots holding two positions followed by 0
            // yield two taxes, and later slots are not read.
            for (int i = 1; i <= Model.Taxes.TaxGroup.MAX_TAXES; i++)
            {
                if (taxGroup[i] == 0)
                {
                    break;
                }
                ITax tax;
                int status;
                // Checks the SDK version for every slot and picks Tax or Tax029 to match. Both
                // classes are stored through the ITax interface.
                if (SDK.SDKWrapper.Instance.GetSDKVersion() < 29) {
                    tax = new AcoSDK.Tax();
                    status = ((AcoSDK.Tax)tax).GetCard(taxGroup[i]);
                } else {
                    tax = new AcoSDK.Tax029();
                    status = ((AcoSDK.Tax029)tax).GetCard(taxGroup[i]);
                }
                // Every failing status throws, including NOT_FOUND, so one missing tax aborts the
                // whole group.
                if (status != SDK.AcombaStatus.SUCCESS)
                    throw new Exception(I18n.Get("error") + SDK.SDKWrapper.Instance.GetErrorMessage(status));
                taxes.Add(tax);
            }
            return taxes;
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null. Otherwise a found tax is returned, a missing one
            // warns and returns null, and any other status throws.
            if (cp == 0) return null;
            AcoSDK.Tax acoTax = new AcoSDK.Tax();

            int status = acoTax.GetCard(cp);
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoTax;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Tax with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.Tax.
            return ((AcoSDK.Tax)acombaEntity).TaUnique;
        }
    }
}
