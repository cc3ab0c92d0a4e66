/*
 * Looks up product-supplier records in the Acomba SDK by card position and gives BaseDAO their
 * unique id. It has no streaming, so suppliers are only read one at a time through these hooks.
 */
using AcoSDK;
using log4net;
using System;
using System.Runtime.InteropServices;
namespace AcombaService.DAO
{
    public class ProductSupplierDAO : BaseDAO
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProductSupplierDAO));

        /// <summary>
        /// Holds the one shared instance, created the first time Instance is read.
        /// </summary>
        private static ProductSupplierDAO instance = null;

        private ProductSupplierDAO() { }

        public static ProductSupplierDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductSupplierDAO();
                }
                return instance;
            }
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null without touching the SDK.
            if (cp == 0) return null;
            ProductSupplier acoProductSupplier = new ProductSupplier();

            int status = acoProductSupplier.GetCard(cp);
            // A found record is returned and a missing one is logged and returns null. Any other
            // status throws with the SDK's message.
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoProductSupplier;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"ProductSupplier with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.ProductSupplier.
            return ((AcoSDK.ProductSupplier)acombaEntity).PSUnique;
        }
    }
}
