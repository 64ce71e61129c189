// Stand-in for the MultiLanguageForXAML library, written for ValdeTec: texts come from the flat
// JSON file oem/lang/<culture>.json under the program folder.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace MultiLanguageForXAML
{
    public static class LanService
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> cache = new();

        // Until UpdateCulture is called, the culture follows the OS: "China" for Chinese, else "English".
        private static volatile Dictionary<string, string> current =
            Load(CultureInfo.CurrentUICulture.Name.Contains("zh") ? "China" : "English");

        /// <summary>The text of the key in the current culture, or "" when the key is missing.</summary>
        public static string Get(string key)
        {
            return key != null && current.TryGetValue(key, out string value) ? value : string.Empty;
        }

        /// <summary>Switches to the language file of that name (loaded once, then cached).</summary>
        public static void UpdateCulture(string name)
        {
            current = Load(name);
        }

        private static Dictionary<string, string> Load(string name)
        {
            return cache.GetOrAdd(name, n =>
            {
                string path = Path.Combine(AppContext.BaseDirectory, "oem", "lang", n + ".json");
                if (!File.Exists(path))
                {
                    // A culture without its file reads the English one, when that is there.
                    return n == "English" ? new Dictionary<string, string>() : Load("English");
                }
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                return doc.RootElement.EnumerateObject()
                    .Where(p => p.Value.ValueKind == JsonValueKind.String)
                    .ToDictionary(p => p.Name, p => p.Value.GetString() ?? string.Empty);
            });
        }
    }

    /// <summary>Imported with "using static" by the callers; it has no members of its own.</summary>
    public static class MultiLanguageServiceHelper
    {
    }
}
