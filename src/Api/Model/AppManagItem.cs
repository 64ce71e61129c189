/*
 * Declares two property-only types: an app entry with names, activity, icon, path and a hide flag,
 * and a device id paired with an isIng flag.
 */
namespace ValdeTec.Api.Model
{
    public class AppManagItem
    {
        public string name { get; set; }
        public string pagename { get; set; }
        public string activity { get; set; }
        public string icon { get; set; }
        public string path { get; set; }
        public bool isHide { get; set; }
    }


    public class AutojsOperateItem
    {
        public string deviceId { get; set; }
        public bool isIng { get; set; }
    }
}
