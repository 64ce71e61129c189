namespace ValdeTec.Helpers
{
    /// <summary>Imported with "using static" (MainWindow.6); the language is applied by MainWindow's constructor.</summary>
    public static class MultiLanguageServiceHelper
    {
    }
}
