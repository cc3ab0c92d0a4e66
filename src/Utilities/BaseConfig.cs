/*
 * Root configuration holding the command-server settings. It is valid only when the URL, user name
 * and password are all non-blank, and it prints as indented JSON.
 */
using System.Xml.Serialization;

namespace Utilities
{
    public class BaseConfig
    {
        public BaseConfig()
        {
            // PLive starts non-null, so a config read without that element still has an empty
            // PLiveConfig.
            PLive = new PLiveConfig();
        }

        public PLiveConfig PLive { get; set; }

        /// <summary>
        /// Folder the config was read from; not stored.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ConfigPath { get; set; }

        public bool IsValid()
        {
            return PLive != null && !string.IsNullOrWhiteSpace(PLive.Url) && !string.IsNullOrWhiteSpace(PLive.Username) && !string.IsNullOrWhiteSpace(PLive.Password);
        }

        public override string ToString()
        {
            // The password and ConfigPath carry JsonIgnore, so neither shows in this text.
            return JSonConverter.ConvertObjectToJSon(this);
        }
    }
}
