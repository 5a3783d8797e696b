using System;
using System.Text;
using Android.Content;
using Android.Preferences;
using Android.Webkit;
using Newtonsoft.Json.Linq;

namespace TalneTix.Android
{
    public static class VersionHelper
    {
        /// <summary>
        /// 检查远程web最新版本
        /// </summary>
        /// <returns></returns>
        public static bool CheckWebUpdate(Context context,WebView webView, string url)
        {
            string serverVersion = VersionHelper.GetLastWebVersion(url);
            ISharedPreferences sp = PreferenceManager.GetDefaultSharedPreferences(context);
            string appVersion = sp.GetString("web_version", "");
            // A failed lookup returns an empty string, which is no version: nothing changes. On
            // first run the stored default is empty, so a real server version counts as a change.
            if (serverVersion != "" && appVersion != serverVersion)
            {
                ISharedPreferencesEditor editor = sp.Edit();
                editor.PutString("web_version", serverVersion);
                // Apply writes asynchronously, so the cache clear does not wait for the new
                // version to be saved.
                editor.Apply();
                webView.ClearCache(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取web最新版本
        /// </summary>
        /// <returns></returns>
        public static string GetLastWebVersion(string url)
        {
            // Network errors and a body that is not JSON throw out of this method; only a false
            // "success" becomes an empty string.
            JObject res = JObject.Parse(HttpHelper.Get(url));
            if (System.Convert.ToBoolean(res["success"]))
            {
                return (res["data"]["web_version"]).ToString();
            }
            return "";
        }
    }
}
