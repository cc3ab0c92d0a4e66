/*
 * Loads product records from the Acomba SDK by product number or by card position, and converts
 * them to Product models. The card lookup comes in three SDK record classes: Product, Product022
 * and Product033. The single shared instance gives BaseDAO its lookup and unique-id hooks.
 * StreamToProgression walks all products in key order, keeps either all of them or only those
 * changed since the last sync, and sends the converted models to the response queue in batches.
 */
using AcoSDK;
using AcombaService.Model.Products;
using AcombaService.SDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class ProductDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProductDAO));

        /// <summary>
        /// Holds the one shared instance, created on the first read of Instance and reused after
        /// that.
        /// </summary>
        private static ProductDAO instance = null;

        private ProductDAO() { }

        public static ProductDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductDAO();
                }
                return instance;
            }
        }

        /// <summary>
        /// Looks the product up by number, then converts it using the given language. It passes
        /// false as the third argument, where streaming passes true.
        /// </summary>
        public Model.Products.Product GetProductByNumber(string number, string language)
        {
            return Model.Products.Product.CreateFromAcomba(GetAcoProductByNumber(number), language, false);
        }

        public AcoSDK.Product GetAcoProductByNumber(string number)
        {
            AcoSDK.Product acoProduct = new AcoSDK.Product();

            // The number is written into the key field before FindKey, so the search on index 1
            // looks for exactly this product number.
            acoProduct.PKey_PrNumber = number;
            int status = acoProduct.FindKey(1, true);
            // Here NOT_FOUND returns null without a warning, unlike the lookups by card position.
            // Other failing statuses throw with a localized "error" prefix.
            if (status == AcombaStatus.SUCCESS)
            {
                return acoProduct;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 means "no record" and returns null before the SDK is called.
            if (cp == 0) return null;
            AcoSDK.Product acoProduct = new AcoSDK.Product();

            int status = acoProduct.GetCard(cp);
            // A missing card is logged as a warning and returns null. Any other failure throws
            // with the SDK's message.
            if (status == AcombaStatus.SUCCESS)
            {
                return acoProduct;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Product with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(Object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.Product, so this hook only fits
            // entities returned by this DAO's product lookup.
            return ((AcoSDK.Product)acombaEntity).PrUnique;
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            AcoSDK.Product acoProduct = new AcoSDK.Product();
            int totalSend = 0;
            // Reads products along key 1 from first to last, reusing one SDK object. Any status
            // other than SUCCESS ends the walk.
            int status = acoProduct.FirstKey(1, true);
            List<object> products = new List<object>();
            while (status == AcombaStatus.SUCCESS)
            {
                // In FULL mode every product is kept. Otherwise only products with PrTimeModified
                // at or after LastSync are kept. totalSend counts products sent, not records read:
                // in incremental mode, 10 records with 3 changed since LastSync return 3.
                if (syncRequest.Mode == SyncMode.FULL || acoProduct.PrTimeModified >= syncRequest.LastSync)
                {
                    totalSend ++;
                    // SystemLang takes priority, and Lang is used only when SystemLang is null.
                    Model.Products.Product product = Model.Products.Product.CreateFromAcomba(acoProduct, syncRequest.SystemLang ?? syncRequest.Lang, true);
                    // The IsDebugEnabled check skips formatting the product string when debug
                    // logging is off.
                    if (LOG.IsDebugEnabled) LOG.Debug($"Product : {product}");
                    products.Add(product);
                    // Flushes a full batch to the response queue and clears the list, so at most
                    // BATCH_SIZE models are held at once.
                    if (products.Count == BATCH_SIZE)
                    {
                        SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, products);
                        products.Clear();
                    }
                }
                status = acoProduct.NextKey(1, true);
            }
            // Sends the last partial batch. If nothing matched, no message is sent and 0 is
            // returned.
            if (products.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, products);
            return totalSend;
        }

        /// <summary>
        /// Performs the same card-position lookup as GetAcombaEntityByCp, but loads the record into
        /// the Product022 SDK class. The handling of 0, not-found and failure is the same.
        /// </summary>
        public AcoSDK.Product022 GetAcoProduct022ByCP(int cp)
        {
            if (cp == 0) return null;
            AcoSDK.Product022 acoProduct = new AcoSDK.Product022();

            int status = acoProduct.GetCard(cp);
            if (status == AcombaStatus.SUCCESS)
            {
                return acoProduct;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Product with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        /// <summary>
        /// Performs the same card-position lookup again, this time into the Product033 SDK class,
        /// with identical handling of 0, not-found and failure.
        /// </summary>
        public AcoSDK.Product033 GetAcoProduct033ByCP(int cp)
        {
            if (cp == 0) return null;
            AcoSDK.Product033 acoProduct = new AcoSDK.Product033();

            int status = acoProduct.GetCard(cp);
            if (status == AcombaStatus.SUCCESS)
            {
                return acoProduct;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Product with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(status));
            }
        }
    }
}
