using System;

namespace Utilities.SQS.Requests
{
    public class SyncRequest : BaseRequest
    {
        public string EntityName { get; set; }

        public SyncMode Mode { get; set; }

        /// <summary>
        /// In INCREMENTAL mode, only entities modified since then are sent.
        /// </summary>
        public DateTime LastSync { get; set; }

        public string SystemLang { get; set; }
    }
}
