using AcoSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static AcoSDK.AcombaX;

namespace AcombaService.SDK
{
    public class SDKWrapper
    {
        private SDKWrapper() { }

        /// <summary>
        /// The finalizer runs on the finalizer thread and decrements the count like any other
        /// Logout.
        /// </summary>
        ~SDKWrapper()
        {
            Logout();
        }

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(SDKWrapper));
        // Created with the type, so concurrent first calls share one instance.
        private static readonly SDKWrapper instance = new SDKWrapper();
        public static SDKWrapper Instance
        {
            get
            {
                return instance;
            }
        }
        private AcombaX acomba;
        private Configuration.Config config = null;
        private int inProgressOperations = 0;
        /// <summary>
        /// Logs in once to validate the settings, then logs out; only config errors are logged,
        /// other exceptions propagate. A failed Login is not followed by a Logout.
        /// </summary>
        public void InitializeSDK(Configuration.Config config)
        {
            this.config = config;
            try
            {
                Login(config);
                Logout();
            }
            catch (Exceptions.AcombaConfigException e)
            {
                LOG.Error(String.Format("Problem with Acomba Config {0}", e.Detail));
            }
        }

        public string GetVersion()
        {
            if (config != null && !string.IsNullOrWhiteSpace(config.Acomba.Executable) && File.Exists(config.Acomba.Executable))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(config.Acomba.Executable);
                return info.FileVersion;
            }
            return null;
        }

        public int GetSDKVersion()
        {
            AcoSDKX sdk = new AcoSDKX();
            return sdk.VaVersionSDK;
        }

        private void Login(Configuration.Config config)
        {
            lock (this)
            {
                // A positive count means an earlier Login completed, so a nested caller only bumps
                // the count and reuses the open company instead of reopening it. Checked under the
                // lock, so a Logout cannot close the company in between.
                if (Volatile.Read(ref inProgressOperations) > 0)
                {
                    // We Logged in successfully before, don't logout until all processes are completed
                    Interlocked.Increment(ref inProgressOperations);
                    return;
                }
                // A Login that failed after opening its company left it open.
                acomba?.CloseCompany();
                acomba = new AcombaX();

                AcoSDKX sdk = new AcoSDKX();

                User user = new User();

                int sdkVersion = sdk.VaVersionSDK;
                int status = sdk.Start(sdkVersion);

                if (status != AcombaStatus.SUCCESS)
                {
                    throw new Exception(GetErrorMessage(status));
                }
                // A null argument falls back to the stored config; if both are null the SDK is
                // started but no company is opened and the count is not raised.
                config = config ?? this.config;
                if (config == null)
                    return;

                LOG.Debug("Login using config " + Utilities.JSonConverter.ConvertObjectToJSon(config));

                if (!Directory.Exists(config.Acomba.DataPath))
                {
                    throw new Exception($"`{config.Acomba.DataPath}` not found");
                }

                int company = acomba.CompanyExists(config.Acomba.DataPath);
                if (company == 0)
                {
                    // CompanyExists returns no error code, so there is no message to add.
                    throw new Exceptions.AcombaConfigException("invalidDataPath", config.Acomba.DataPath, null);
                }

                status = acomba.OpenCompany(config.InstallationPath, config.Acomba.DataPath);
                if (status != AcombaStatus.SUCCESS)
                {
                    throw new Exceptions.AcombaConfigException("invalidDataPath", config.Acomba.DataPath, GetErrorMessage(status));
                }

                user.PKey_UsNumber = config.Acomba.Username;
                // Looks up the user record by the number set just above; the returned card
                // position is what LogCurrentUser needs.
                status = user.FindKey(1, true);
                if (status != AcombaStatus.SUCCESS)
                {
                    if (status == AcombaStatus.NOT_FOUND)
                    {
                        throw new Exceptions.AcombaConfigException("userNotFound", config.Acomba.Username, null);
                    }
                    else
                    {
                        throw new Exception(GetErrorMessage(status));
                    }
                }


                status = acomba.LogCurrentUser(user.Key_UsCardPos, config.Acomba.Password);
                if (status != AcombaStatus.SUCCESS)
                {
                    throw new Exceptions.AcombaConfigException("msgError_Unauthorized", "", null);
                }

                // The count is raised only after every step succeeds; any throw above leaves it
                // unchanged while the COM objects stay assigned until the next Login.
                Interlocked.Increment(ref inProgressOperations);
            }
        }
        private void Logout()
        {
            lock (this)
            {
                // Every Logout decrements, so callers log out only after a Login that succeeded.
                Interlocked.Decrement(ref inProgressOperations);
                if (Volatile.Read(ref inProgressOperations) > 0)
                {
                    LOG.Warn("Another operation needs Acomba to stay logged in...");
                    return;
                }
                if (acomba == null)
                    return;
                LOG.Info("Logout");
                acomba?.CloseCompany();
                acomba = null;
            }
        }

        public string GetErrorMessage(int error)
        {
            // Without an open session a fresh COM object is created only to translate the code, so
            // messages stay available after Logout or a failed Login.
            if (acomba == null)
            {
                return new AcombaX().GetErrorMessage(error);
            }

            return acomba.GetErrorMessage(error);
        }

        public void TestConfig(Configuration.Config config)
        {
            LOG.Info("Test config started");
            Login(config);
            LOG.Info("Test config completed");
            Logout();
        }

        public object ExecuteInAcombaSession(AcombaSessionTemplateCallback callback, Dictionary<string, object> data = null)
        {
            Login(config);
            // Logout runs even when the callback throws, so the count drops and the company closes.
            try
            {
                return callback?.DoInAcomba(data);
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Reconnect drops one reference and takes it back; the company is closed and reopened only
        /// when no other operation holds the session.
        /// </summary>
        public void Reconnect()
        {
            Logout();
            Login(config);
        }

        public string GetAcombaExecutable()
        {
            return config?.Acomba?.Executable;
        }
    }
}
