namespace ValdeTec.Helpers
{
    /// <summary>Imported with "using static" (MainWindow.PhoneActions); the language is applied by MainWindow's constructor.</summary>
    public static class MultiLanguageServiceHelper
    {
    }
}
