/*
 * Position and size for one device id as doubles; as a record it compares by value.
 */
namespace ValdeTec.Api.Model
{
  public record SmallSizeInfo
    {
        public string deviceId { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public double x { get; set; }
        public double y { get; set; }
    }
}
