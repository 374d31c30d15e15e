/*
 * Parses a JSON document that is embedded in the assembly as a resource, once, when Settings is
 * first read. It then serves values from it by colon-separated key paths, returning an empty
 * string when a path cannot be resolved.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Peldaria
{
    internal class AppSettingsManager
    {
        private static AppSettingsManager _instance;
        private readonly JObject _secrets;

        private const string Namespace = "Peldaria";
        private const string Filename = "appsettings.json";

        private AppSettingsManager()
        {
            var assembly = typeof(AppSettingsManager).GetTypeInfo().Assembly;
            if (assembly != null) {
                // If no resource has this name, _secrets stays null and every lookup returns
                // empty.
                var stream = assembly.GetManifestResourceStream("Peldaria." + Filename);
                if (stream != null) {
                    using (var reader = new StreamReader(stream)) {
                        var result = reader.ReadToEnd();
                        if (result != null) {
                            _secrets = JObject.Parse(result);
                        }
                    }
                }
            }
        }

        public static AppSettingsManager Settings {
            get {
                // Created lazily on the first read, then reused.
                if (_instance == null) {
                    _instance = new AppSettingsManager();
                }
                return _instance;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public string this[string name] {
            get {
                try {
                    // Each colon segment goes down one level, so "Db:Host" reads
                    // _secrets["Db"]["Host"].
                    string[] c = name.Split(':');
                    JToken lvl = _secrets[c[0]];
                    for (int i = 1; i < c.Length; i++) {
                        lvl = lvl[c[i]];
                    }
                    // ReSharper disable once AssignNullToNotNullAttribute
                    return lvl.ToString();
                } catch (Exception) {
                    // ignored
                }
                // Reached when any step throws, such as when a missing segment leaves a null token
                // that is then indexed or converted.
                return string.Empty;
            }
        }
    }
}
