/*
 * A sync request that names the orders to import by number, or by a From/To range given as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AcombaService.Requests
{
    public class ImportOrdersRequest : Utilities.SQS.Requests.SyncRequest
    {
        /// <summary>
        /// Parsing is exact, so a value with fractional seconds or a time-zone suffix throws
        /// FormatException.
        /// </summary>
        private static readonly string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";
        private static readonly CultureInfo CULTURE_INFO = new CultureInfo("en-US");

        public List<string> Numbers { get; set; }
        public string From { get; set; }
        public string To { get; set; }

        public DateTime GetFromDate()
        {
            return ConvertToDate(From);
        }

        public DateTime GetToDate()
        {
            return ConvertToDate(To);
        }

        private DateTime ConvertToDate(string dateStr)
        {
            // A null or empty bound becomes DateTime.MinValue instead of throwing.
            return string.IsNullOrEmpty(dateStr) ? DateTime.MinValue : DateTime.ParseExact(dateStr, DATE_FORMAT, CULTURE_INFO);
        }
    }
}
