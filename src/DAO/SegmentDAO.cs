/*
 * Looks up segment records in the Acomba SDK by card position and gives BaseDAO their unique id
 * through the single shared instance. There is no streaming for segments.
 */
using AcoSDK;
using log4net;
using System;
using System.Runtime.InteropServices;

namespace AcombaService.DAO
{
    public class SegmentDAO : BaseDAO
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SegmentDAO));

        /// <summary>
        /// Holds the one shared instance, created lazily on the first read of Instance.
        /// </summary>
        private static SegmentDAO instance = null;

        private SegmentDAO() { }
        
        public static SegmentDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SegmentDAO();
                }
                return instance;
            }
        }

        public override Object GetAcombaEntityByCp(int cp)
        {
            // A card position of 0 returns null before the SDK is called.
            if (cp == 0) return null;
            AcoSDK.Segment acoSegment = new AcoSDK.Segment();

            int status = acoSegment.GetCard(cp);
            // SUCCESS returns the segment, and NOT_FOUND warns and returns null. Any other status
            // throws with the SDK's message.
            if (status == SDK.AcombaStatus.SUCCESS)
            {
                return acoSegment;
            }
            else if (status == SDK.AcombaStatus.NOT_FOUND)
            {
                LOG.Warn($"Segment with CP : {cp} not found");
                return null;
            }
            else
            {
                throw new Exception(I18n.Get("error") + ": " + SDK.SDKWrapper.Instance.GetErrorMessage(status));
            }
        }

        protected override int GetUnique(object acombaEntity)
        {
            // The cast throws if the entity is not a Segment.
            return ((Segment)acombaEntity).SeUnique;
        }
    }
}
