/*
 * Bridges the application and a remote update web service: it reads the running build's version
 * and product data from assembly attributes, and converts between System.Version and the service's
 * own Version type. Update info and update packages are fetched through a service proxy that is
 * created fresh for each call and pointed at a configured address. The asynchronous methods put
 * the caller's success and error delegates into a small holder object that travels with the
 * request as its user state. The completion handler then unpacks that holder to route the result
 * or the failure. The synchronous lookup hides every failure behind a null result.
 */
using System;
using System.IO;
using System.Reflection;
using CryptoClient.UpdateService;
using Version = System.Version;
using TORDALOR.Utility.Reflection;

namespace CryptoClient
{
    public class SoftwareUpdateService
    {
        /// <summary>
        /// Reads the version of the assembly that defines this class and writes it to the trace
        /// before returning it.
        /// </summary>
        public static Version ApplicationVersion
        {
            get
            {
                Settings.Trace(string.Format("[{0}] > [{1}] - [{2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Assembly.GetAssembly(typeof(SoftwareUpdateService)).GetName().Version.ToString()));
                return Assembly.GetAssembly(typeof(SoftwareUpdateService)).GetName().Version;
            }
        }

        /// <summary>
        /// Null when the attribute is absent or when its string cannot be parsed, because the
        /// exception from the Version constructor is swallowed. Null then flows through
        /// GetUpdateServiceVersion as a null service version.
        /// </summary>
        public static Version ApplicationRTMVersion
        {
            get
            {
                Version rtmVersion = null;
                try
                {
                    Assembly assembly = typeof(Program).Assembly;
                    Attribute custAttr = Attribute.GetCustomAttribute(assembly, typeof(RTMVersionAttribute));
                    if (custAttr != null)
                    {
                        rtmVersion = new Version(((RTMVersionAttribute)custAttr).Version);
                    }
                }
                catch { }
                Settings.Trace(string.Format("[{0}] > [{1}] - [{2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), rtmVersion));
                return rtmVersion;
            }
        }

        /// <summary>
        /// Returns null when the assembly carries no product attribute.
        /// </summary>
        public static string ProductName
        {
            get
            {
                string productName = null;
                try
                {
                    Assembly assembly = typeof(Program).Assembly;
                    Attribute custAttr = Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                    if (custAttr != null)
                    {
                        productName = ((AssemblyProductAttribute)custAttr).Product;
                    }
                }
                catch { }
                return productName;
            }
        }

        /// <summary>
        /// Both values are read once, when the class is first used, and every call shares them; an
        /// UpdateServiceUrl app setting overrides the built-in address.
        /// </summary>
        private static string productID = CryptoClient.Properties.Resources.ProductID_CryptoClient;
        private static string updateURL = System.Configuration.ConfigurationManager.AppSettings["UpdateServiceUrl"] ?? "http://update.example:80/TORDALOR.Update.Services/UpdateService/";

        /// <summary>
        /// Passed as the request's user state so that the shared completion handler knows which
        /// caller's delegates to invoke.
        /// </summary>
        private class UpdateInfoEventArgs
        {
            public Action<UpdateInfo> Callback;
            public Action<Exception> ErrorCallback;
            public UpdateInfoEventArgs(Action<UpdateInfo> Callback, Action<Exception> ErrorCallback)
            {
                this.Callback = Callback;
                this.ErrorCallback = ErrorCallback;
            }
        }

        public void GetUpdateInfoAsync(Action<UpdateInfo> Callback, Action<Exception> ErrorCallback)
        {
            UpdateService.UpdateService srv = new UpdateService.UpdateService();
            srv.Url = updateURL;
            // The handler is attached before the call starts so that completion cannot be missed.
            srv.GetUpdateInfoRTMCompleted += new GetUpdateInfoRTMCompletedEventHandler(srv_GetUpdateInfoRTMCompleted);
            try
            {
                srv.GetUpdateInfoRTMAsync(productID, GetUpdateServiceVersion(ApplicationRTMVersion), new UpdateInfoEventArgs(Callback, ErrorCallback));
            }
            catch (Exception e)
            {
                // A failure while starting the request reaches the caller through the same error
                // path as a failure reported later.
                ErrorCallback(e);
            }
        }
        /// <summary>
        /// If the success callback itself throws, the error callback is invoked as well, so one
        /// caller may receive both.
        /// </summary>
        private void srv_GetUpdateInfoRTMCompleted(object sender, GetUpdateInfoRTMCompletedEventArgs e)
        {
            UpdateInfoEventArgs callback = (UpdateInfoEventArgs)e.UserState;
            try
            {
                if (e.Error == null)
                    callback.Callback(e.Result);
                else
                    callback.ErrorCallback(e.Error);
            }
            catch (Exception ex)
            {
                callback.ErrorCallback(ex);
            }
        }

        private class UpdateStreamEventArgs
        {
            public Action<Stream> Callback;
            public Action<Exception> ErrorCallback;
            public UpdateStreamEventArgs(Action<Stream> Callback, Action<Exception> ErrorCallback)
            {
                this.Callback = Callback;
                this.ErrorCallback = ErrorCallback;
            }
        }
        public void GetUpdateStreamAsync(UpdateInfo UpdateInfo, long Offset, Action<Stream> Callback, Action<Exception> ErrorCallback)
        {
            UpdateService.UpdateService srv = new UpdateService.UpdateService();
            srv.Url = updateURL;
            srv.GetUpdateStreamCompleted += new GetUpdateStreamCompletedEventHandler(srv_GetUpdateStreamCompleted);
            try
            {
                // The boolean flag is derived from the offset: for example, Offset 0 sends true
                // and Offset -1 sends false, while the offset itself is always passed unchanged.
                srv.GetUpdateStreamAsync(productID, UpdateInfo, Offset, Offset >= 0, new UpdateStreamEventArgs(Callback, ErrorCallback));
            }
            catch (Exception e)
            {
                ErrorCallback(e);
            }
        }
        private void srv_GetUpdateStreamCompleted(object sender, GetUpdateStreamCompletedEventArgs e)
        {
            UpdateStreamEventArgs callback = (UpdateStreamEventArgs)e.UserState;
            try
            {
                if (e.Error == null)
                    callback.Callback(new MemoryStream(e.Result));
                else
                    callback.ErrorCallback(e.Error);
            }
            catch (Exception ex)
            {
                callback.ErrorCallback(ex);
            }
        }

        /// <summary>
        /// Blocks until the service answers. Null means either that no info came back or that
        /// building or calling the proxy failed.
        /// </summary>
        public static UpdateInfo GetUpdateInfo()
        {
            try
            {
                UpdateService.UpdateService srv = new UpdateService.UpdateService();
                srv.Url = updateURL;
                return srv.GetUpdateInfoRTM(productID, GetUpdateServiceVersion(ApplicationRTMVersion));
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reads the fields of the argument without a null check, so it needs a non-null argument.
        /// </summary>
        public static Version GetSystemVersion(UpdateService.Version Version)
        {
            return new Version(Version._Major, Version._Minor, Version._Build, Version._Revision);
        }

        public static UpdateService.Version GetUpdateServiceVersion(Version Version)
        {
            UpdateService.Version version = null;
            // A System.Version built from only two parts, such as 1.2, reports Build and Revision
            // as -1, and those -1 values are copied across unchanged.
            if (Version != null)
            {
                version = new UpdateService.Version();
                version._Major = Version.Major;
                version._Minor = Version.Minor;
                version._Build = Version.Build;
                version._Revision = Version.Revision;
            }
            return version;
        }
    }
}
