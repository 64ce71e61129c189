/*
 * Connection settings held in plain properties: two address and port pairs, self and target ids
 * with token and time strings, a connected flag, and the flags isp2p, _isLan, _isV6, isUpnp and
 * isWebrtc.
 */
namespace ValdeTec.Api.Model
{
    public class UDPConnectModel
    { 
        public bool isp2p { get; set; }
        public bool isConnect { get; set; }
        public bool _isLan { get; set; }
        public string serviceip { get; set; }
        public string tsServerIP { get; set; }
        public int port { get; set; }
        public int tsport { get; set; }
        public string stdSelfID { get; set; }
        public string stdTargetfID { get; set; }
        public string stdToken { get; set; }
        public string stdTimeStr { get; set; }
        public bool _isV6 { get; set; }
        public bool isUpnp { get; set; }
        public bool isWebrtc { get; set; }


    }
}
