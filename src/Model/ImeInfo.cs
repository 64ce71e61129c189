/*
 * Describes input methods: ImeInfo holds an install flag and a list of ImeItem entries, each with
 * names, a package, an icon and a search flag.
 */
using System.Windows.Media;

namespace ValdeTec.Model;

public class ImeInfo
{
    public bool isInstall { get; set; }
    /// <summary>
    /// ImeItems is a public field created empty, so a new instance starts with an empty list rather
    /// than null.
    /// </summary>
    public List<ImeItem> ImeItems = new List<ImeItem>();
}

public class ImeItem
{
    public string name { get; set; }
    public string packname { get; set; }
    public string appName { get; set; }
    public ImageSource icon { get; set; }

    public bool isSearch { get; set; }
}
