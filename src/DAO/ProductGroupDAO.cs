/*
 * Reads product group records from the Acomba SDK, by card position or by group number.
 * StreamToProgression sends every group, converted to a ProductGroup model, to the sync request's
 * response queue in batches. The single shared instance also gives BaseDAO its lookup and
 * unique-id hooks. Status codes and error text come from the SDK namespace, referenced here by
 * qualified names.
 */
using AcoSDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;

namespace AcombaService.DAO
{
    public class ProductGroupDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProductGroupDAO));

        /// <summary>
        /// Holds the one shared instance, created lazily on the first read of Instance.
        /// </summary>
        private static ProductGroupDAO instance = null;

        private ProductGroupDAO() { }

        public static ProductGroupDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductGroupDAO();
                }
                return instance;
            }
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null without an SDK call.
            if (cp == 0) return null;
            ProductGroup acoProductGroup = new ProductGroup();

            int status = acoProductGroup.GetCard(cp);
            // SUCCESS returns the loaded group and NOT_FOUND logs a warning and returns null.
            // Every other status throws with the SDK's message.
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoProductGroup;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"ProductGroup with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        public int StreamToProgression(SyncRequest syncRequest)
        {
            AcoSDK.ProductGroup acoProductGroup = new AcoSDK.ProductGroup();
            int totalSend = 0;
            // Reads all groups along key 1 with no date filter, so the sync mode and LastSync are
            // ignored here. A non-SUCCESS status stops the loop.
            int status = acoProductGroup.FirstKey(1, true);
            List<object> productGroups = new List<object>();
            while (status == SDK.AcombaStatus.SUCCESS)
            {
                totalSend ++;
                Model.Products.ProductGroup productGroup = Model.Products.ProductGroup.CreateFromAcomba(acoProductGroup);
                productGroups.Add(productGroup);
                // Logs each converted group only when debug logging is enabled.
                if (LOG.IsDebugEnabled) LOG.Debug($"ProductGroup : {productGroup}");
                // Sends and clears the list each time it reaches BATCH_SIZE. The leftover partial
                // batch is sent after the loop.
                if (productGroups.Count == BATCH_SIZE)
                {
                    SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, productGroups);
                    productGroups.Clear();
                }
                status = acoProductGroup.NextKey(1, true);
            }
            // Sends any leftover groups. With no groups, nothing is sent and 0 is returned.
            if (productGroups.Count > 0) SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, productGroups);
            return totalSend;
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not an AcoSDK.ProductGroup.
            return ((AcoSDK.ProductGroup)acombaEntity).PGUnique;
        }

        /// <summary>
        /// Finds a group by number through key 1 after setting the key field. A number of 0 returns
        /// null, as does a missing group after a warning. Other failures throw.
        /// </summary>
        public ProductGroup GetAcoProductGroupByNumber(int number)
        {
            if (number == 0) return null;
            AcoSDK.ProductGroup acoProductGroup = new AcoSDK.ProductGroup();

            acoProductGroup.PKey_PGNumber = number;
            int status = acoProductGroup.FindKey(1, true);
            if(status == SDK.AcombaStatus.SUCCESS)
            {
                return acoProductGroup;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"ProductGroup with number : {number} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }
    }
}
