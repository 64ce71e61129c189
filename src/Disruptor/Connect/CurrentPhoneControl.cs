/*
 * Event slot for the connect ring buffer, carrying the device id to start.
 */
namespace ValdeTec.Disruptor.Connect
{
    public class CurrentPhoneControl
    {
        public string devideId { get; set; }
    }
}
