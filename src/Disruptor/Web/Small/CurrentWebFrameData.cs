/*
 * Ring slot holding one device id, shared by WebHostClient and WebSmallClient.
 */
namespace ValdeTec.Disruptor.Web.Small
{
    public class CurrentWebFrameData
    {
        public string devideId { get; set; }
    }
}
