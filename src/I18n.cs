/*
 * Looks up localized resource strings, reading the French variant of a key once Lang has been set
 * to "fr".
 */
using System;
using System.Text;

namespace AcombaService
{
    public class I18n
    {
        private static String _suffixKey = "";

        public static String Lang
        {
            set
            {
                _suffixKey = "fr".Equals(value) ? "__fr" : "";
            }
        }

        public static String Get(String key)
        {
            // With Lang "fr", the key "orderNotFound" reads "orderNotFound__fr"; a resource that
            // does not exist yields an empty string rather than null.
            var text = AcombaService.Properties.Resources.ResourceManager.GetString(String.Format("{0}{1}", key, _suffixKey));

            if (text != null)
                return text;
            else 
                return "";
        }

    }
}
