// Stand-in for the few Android API members that the helpers call (there is no Android SDK or
// device here): a Context that holds its default preferences in memory, and a WebView that only
// counts how often its cache was cleared.
using System.Collections.Generic;

namespace Android.Content
{
    public class Context
    {
        internal readonly Dictionary<string, string> Preferences = new Dictionary<string, string>();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new SharedPreferences(context.Preferences);
        }

        private class SharedPreferences : ISharedPreferences
        {
            private readonly Dictionary<string, string> values;

            public SharedPreferences(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public string GetString(string key, string defValue)
            {
                return values.TryGetValue(key, out string value) ? value : defValue;
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(values);
            }
        }

        // Edits wait here until Apply, as on the device.
        private class Editor : ISharedPreferencesEditor
        {
            private readonly Dictionary<string, string> values;
            private readonly Dictionary<string, string> edits = new Dictionary<string, string>();

            public Editor(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is kept here as a key that maps to null, whereas Android's
                // putString treats null as removing the key, so GetString then returns the
                // default.
                edits[key] = value;
                return this;
            }

            public void Apply()
            {
                foreach (KeyValuePair<string, string> edit in edits)
                {
                    values[edit.Key] = edit.Value;
                }
            }
        }
    }
}

namespace Android.Webkit
{
    using Android.Content;

    public class WebView
    {
        public WebView(Context context)
        {
        }

        public int CacheClears { get; private set; }

        public void ClearCache(bool includeDiskFiles)
        {
            CacheClears++;
        }
    }
}
