/*
 * Marks a name as either a file or not a file.
 */
namespace ValdeTec.Model;

public class FileData
{
    public bool isFile { get; set; }

    public string Name { get; set; }
}
