/*
 * Describes a file by name, length, path and content, plus an APK name and icon string.
 */
namespace ValdeTec.Model;

public class FileInfo
{
    public string FileName { get; set; }

    public long Lenght { get; set; }

    public string APKName { get; set; }

    public string APKIcon { get; set; }

    public string FilePath { get; set; }

    public string Content { get; set; }
}
