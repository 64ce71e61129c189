using MultiLanguageForXAML;

namespace ValdeTec.Helpers
{
    /// <summary>Applies the saved language at start-up (the file oem\lang\&lt;culture&gt;.json).</summary>
    public static class MultiLanguageServiceHelper
    {
        /// <summary>An empty culture keeps the language of the OS; "zh" is the "China" file.</summary>
        public static void Init(string culture)
        {
            if (!string.IsNullOrWhiteSpace(culture))
            {
                LanService.UpdateCulture(culture == "zh" ? "China" : culture);
            }
        }
    }
}
