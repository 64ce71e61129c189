/*
 * Defines response and listing shapes. OpenCloundRespon wraps a status, a message and a list of
 * openWhiteModel entries, while openWhiteRet reports a per-id success or error. order_devices
 * combines listing fields with connection dimensions and nests a ListItem and a Provider.
 * SubscribeInfo groups an Info, a ListItem list and a Provider. None of these classes contains
 * logic.
 */
namespace ValdeTec.Model;

public class OpenCloundRespon
{
    public int status { get; set; }
    public string msg { get; set; }
    public List<openWhiteModel> data { get; set; }
}

public class openWhiteModel
{
    public int id { get; set; }
    public string device { get; set; }
    public string ip { get; set; }
    public int port { get; set; }

}

public class openWhiteRet
{
    public int id { get; set; }
    public bool success { get; set; }
    public string err { get; set; }
}

/// <summary>
/// The connect fields and surfaceOrientation sit alongside the listing fields, so a single instance
/// carries both the listing data and the connection size.
/// </summary>
public class order_devices
{
    public int id { get; set; }
    public string deviceId { get; set; }

    public string mark { get; set; }
    public int cloudSubscribeId { get; set; }
    public string markName { get; set; }
    public int markNo { get; set; }
    /// <summary>
    /// groupids is not initialised, so it is null until something assigns it.
    /// </summary>
    public List<int> groupids { get; set; }



    public string connectDeviceId { get; set; }
    public int connectWidth { get; set; }
    public int connectHeight { get; set; }

    public int surfaceOrientation { get; set; }

    public ListItem ListItem { get; set; }
    public Provider provider { get; set; }
}

public class SubscribeInfo
{
    public Info info { get; set; }
    public List<ListItem> list { get; set; }
    public Provider provider { get; set; }
}

public class Info
{
    public string name { get; set; }
    /// <summary>
    /// expTime is a DateTime here, whereas the session classes store expiry as a long.
    /// </summary>
    public DateTime expTime { get; set; }
}

public class Provider
{
    public string name { get; set; }
    public string nameEn { get; set; }
    public string contact { get; set; }
}

public class ListItem
{
    public int id { get; set; }
    public string server { get; set; }
    public string authUrl { get; set; }
    public string remark { get; set; }
}

/// <summary>
/// Holds page, size and total as plain ints with no range checks.
/// </summary>
public class pagination
{
    public int page { get; set; }
    public int size { get; set; }
    public int total { get; set; }
}
