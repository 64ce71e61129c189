/*
 * Holds activation and membership data as plain settable properties: time, device and email values
 * and isUsing as strings, member and trial flags, device counts and three integer prices. It has
 * no logic, so reading the string values is left to whoever uses them.
 */
namespace ValdeTec.Api.Model
{
    public class ActivationInfo
    {
        public bool isNewShowType { get; set; }
        public string amountUnit { get; set; }
        public string activeTime { get; set; }
        public string bindDevice { get; set; }
        public string bindEmail { get; set; }
        public string endTime { get; set; }
        public string isUsing { get; set; }
        public bool isMember { get; set; }
        public bool isTrial { get; set; }
        public int maxcountFree { get; set; }
        public int currentDeviceCount { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public int monthPrice { get; set; }
        public int seasonPrice { get; set; }
        public int yearPrice { get; set; }
      
    }  
}
