/*
 * Holds the Acomba connection settings and loads or saves them as an acomba.config XML file in a
 * given folder. When reading, the folder defaults to the one holding the running assembly. Reading
 * decrypts the stored password after deserializing. Writing encrypts it only while serializing, so
 * the in-memory object keeps the plain password. A missing or unreadable file gives a default
 * Config rather than null. Validity needs all four Acomba fields non-blank and the base
 * configuration's own check to pass.
 */
using System;
using System.IO;
using System.Reflection;
using Utilities;
using log4net;

namespace AcombaService.Configuration
{
    public class AcombaConfig
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AcombaConfig));

        public string Executable
        {
            get;
            set;
        }

        public string DataPath
        {
            get;
            set;
        }

        public string Username
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps the password out of the JSON that ToString produces.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Password
        {
            get;
            set;
        }

        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Executable) && !string.IsNullOrWhiteSpace(DataPath) && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);
        }

        public override string ToString()
        {
            return JSonConverter.ConvertObjectToJSon(this);
        }
    }

	public class Config : BaseConfig
	{
		public const string ACOMBA_CONFIG_FILE_NAME = "acomba.config";

        private static readonly ILog LOG = LogManager.GetLogger(typeof(Config));

		public Config()
		{
			Acomba = new AcombaConfig();
        }

        public AcombaConfig Acomba { get; set; }

        public bool IsValid()
        {
            // Both the Acomba settings and the base settings must pass for the whole configuration
            // to be valid.
            return Acomba.IsValid() && base.IsValid();             
        }

        /// <summary>
        /// Acomba installation path, i.e. where XML files will be exported<br/>
        /// <b>Must be the same folder as the Acomba.exe executable</b>
        /// </summary>
        public string InstallationPath
        {
            get
            {
                // For example, an Executable of C:\Acomba\Acomba.exe gives C:\Acomba; a blank
                // Executable gives null.
                if (!string.IsNullOrWhiteSpace(Acomba.Executable))
                {
                    return Path.GetDirectoryName(Acomba.Executable);
                }
                return null;
            }
        }

		/// <summary>
		/// Loads configuration from file
		/// </summary>
		/// <returns></returns>
		public static Config ReadFromXmlFile(string path = null)
		{
			Config config = null;

            if (path == null)
            {
                // Without an explicit folder, the file is looked for beside the running assembly.
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

			string configFile = string.Format("{0}\\{1}", path, ACOMBA_CONFIG_FILE_NAME);

            LOG.Debug("Read config from XML file : "+configFile);

            if (File.Exists(configFile))
			{
				try
				{
					string configStr = FileUtils.ReadFile(configFile);
					if (!string.IsNullOrWhiteSpace(configStr))
					{
						config = XmlUtils.LoadFromXMLString<Config>(configStr);
						// The file holds the password encrypted; decrypting it here lets callers
						// work with plain text.
						config.Acomba.Password = EncryptionUtils.Decrypt(config.Acomba.Password);
					}
				}
				catch (Exception e)
				{
					// Errors are logged and not rethrown; if nothing was deserialized, the default
					// configuration below is returned.
					LOG.Error("Error reading AccountingServiceConfig : " + configFile, e);
				}
			}

			// Default configuration
			if (config == null)
			{
				config = new Config();
			}

            // Recording the folder lets WriteToXmlFile be called with a blank path and save back
            // to the same place.
            config.ConfigPath = path;
			return config;
		}

        public void WriteToXmlFile(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // A blank path keeps the previously recorded ConfigPath.
                ConfigPath = path;
            }
            string filepath = string.Format("{0}\\{1}", ConfigPath, ACOMBA_CONFIG_FILE_NAME);
            LOG.Info(string.Format("Write config to ${0}", filepath));
            string decryptedPwd = Acomba.Password;
            // Encrypted only for serialization, then restored, so the object keeps the plain
            // password after saving, even when the write fails.
            Acomba.Password = EncryptionUtils.Encrypt(decryptedPwd);
            try
            {
                string xml = XmlUtils.ToXml(this);
                FileUtils.WriteInFile(filepath, xml);
            }
            finally
            {
                Acomba.Password = decryptedPwd;
            }
        }


        public override string ToString()
        {
            string accountPwd = Acomba.Password;
            // The password is masked while the base string is built, then put back.
            Acomba.Password = "*****";

            string res = base.ToString();

            Acomba.Password = accountPwd;

            return res;
        }


    }    
}
