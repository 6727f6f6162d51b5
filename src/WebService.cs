/*
 * Checks online for a newer version and gates the app on the answer. If the system reports an
 * internet connection, CheckVersion requests version info with fixed headers. It stores whether an
 * update is offered, with its link and version name, in the static InstaShare_Info. If an update
 * is needed, it shows a modal update dialog: accepting opens a download dialog, and declining
 * shuts the app down. GetObjectAsync fetches and parses the JSON through a request built by
 * CreateHttpWebRequest.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using WebRtc.NET.Utils;

namespace LormeLix
{
    public class WebService
    {
        /// <summary>
        /// Keeps its defaults (false, null, null) until a check returns a JSON object.
        /// </summary>
        public static (bool isNeedToUpdate, string downloadLink, string versionName) InstaShare_Info;

        /// <summary>
        /// Native wininet call that reports whether the system has a connection; the flags it fills
        /// in are ignored.
        /// </summary>
        [DllImportAttribute("wininet", EntryPoint = "InternetGetConnectedState")]
        private extern static bool InternetGetConnectedState(ref uint lpdwFlags, uint dwReserved);

        /// <summary>
        /// async void, so callers cannot await the check; failures are caught and logged inside.
        /// </summary>
        public static async void CheckVersion()
        {
            if (HasInternetConnected())
            {
                // Only a ResultCode equal to this string counts as an update; any other code gives
                // isNeedToUpdate false, with an empty link and version name.
                string canUpdateCode = "9906";
                Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    { "Action", "CheckAndroidVerInfo"},
                    { "APIVersion", "1.0"},
                    { "Language", "zh_cn"},
                    { "Encoding-Type", "gzip"},
                };
                string address = $"{Config.WebUrl}?packageName={Config.PackageName}&versionCode={Config.OTAVersion}";
                Log.srvlog.Debug($"OTA request URL: {address}");
                try
                {
                    if (await GetObjectAsync(address, headers, ContentType: "application/json") is JObject j)
                    {
                        var canUpdate = j["ResultCode"].ToString() == canUpdateCode;
                        InstaShare_Info = GetInfo(j, canUpdate);
                        return;
                    }
                    else
                        await Task.Yield();
                }
                catch (Exception e)
                {
                    Log.srvlog.Error($"WebException{e.ToString()}");
                }
                finally
                {
                    // Runs after a successful check and also after a logged failure; in the
                    // failure case, any earlier successful check decides whether the dialog is
                    // shown.
                    if (InstaShare_Info.isNeedToUpdate)
                    {
                        var updateDialog = new LormeLix.View.UpdateDialog($"v{InstaShare_Info.versionName}") { Topmost = true };
                        DialogManager.Register(updateDialog, DialogManager.Type.Others);
                        DialogManager.Dialog.ShowDialog();
                        // Declining the update ends the application; only accepting continues,
                        // through the download dialog.
                        if (updateDialog.DialogResult == true)
                            new View.DownloadDialog().ShowDialog();
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
        }
        public static bool HasInternetConnected()
        {
            uint dwConnectionState = 0;
            return InternetGetConnectedState(ref dwConnectionState, 0);
        }
        /// <summary>
        /// Defaults to GET with a 3000 ms timeout and keep-alive; each supplied header is added as
        /// given.
        /// </summary>
        public static HttpWebRequest CreateHttpWebRequest(string url, Dictionary<string, string> headers, string ContentType = null, string Method = "GET", int Timeout = 3000, bool KeepAlive = true)
        {
            var webRequest = WebRequest.Create(url) as HttpWebRequest;
            if (headers != null)
            {
                foreach (var item in headers)
                    webRequest.Headers.Add(item.Key, item.Value);
            }
            webRequest.ContentType = ContentType;
            webRequest.KeepAlive = KeepAlive;
            webRequest.Timeout = Timeout;
            webRequest.Method = Method;
            return webRequest;
        }
        public static async Task<JObject> GetObjectAsync(string url, Dictionary<string, string> headers, string ContentType = null)
        {
            var webRequest = CreateHttpWebRequest(url, headers, ContentType);
            try
            {
                string jsonString = null;
                // GetResponseAsync throws WebException for error status codes, so only a
                // successful response body reaches the parser.
                using (var responseStream = await webRequest.GetResponseAsync() as HttpWebResponse)
                    using (var streamReader = new StreamReader(responseStream.GetResponseStream()))
                        jsonString = streamReader.ReadToEnd();
                // JObject.Parse throws if the body is not a single JSON object, for example an
                // array.
                return JObject.Parse(jsonString);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// The getUpdateList fields are read only when canUpdate is true; if either is missing, the
        /// indexer chain throws NullReferenceException, which CheckVersion catches and logs.
        /// </summary>
        static (bool isNeedToUpdate, string downloadLink, string versionName) GetInfo(JObject jsonStrObj, bool canUpdate)
        {
            var downloadLink = canUpdate ? jsonStrObj["getUpdateList"]["downloadLink"].ToString() : "";
            var versionName = canUpdate ? jsonStrObj["getUpdateList"]["versionName"].ToString() : "";
            return (canUpdate, downloadLink, versionName);
        }
    }
}
