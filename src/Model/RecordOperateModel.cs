/*
 * Describes one recorded operation: a type, string parameters and an interval, identified by a
 * GUID. The setters are private, and the JsonProperty attributes fix the JSON names and let
 * Json.NET assign them.
 */
using Newtonsoft.Json;
namespace ValdeTec.Model
{
    public class RecordOperateModel
    {

        /// <summary>
        /// Each construction creates a fresh GUID and immediately passes it with the type to
        /// APIAdapter.RecordOperate. Building an instance therefore always triggers that call, not
        /// only stores data.
        /// </summary>
        public RecordOperateModel(RecordOperateType recordOperateType, string[] parameter, double interval)
        {
            guid = Guid.NewGuid().ToString();
            RecordOperateType = recordOperateType;
            Parameter = parameter;
            Interval = interval;
            ValdeTec.Api.Common.APIAdapter.RecordOperate(guid, RecordOperateType);
        }
        [JsonProperty("guid")]
        public string guid { get; private set; }

        [JsonProperty("RecordOperateType")]
        public RecordOperateType RecordOperateType { get; private set; }

        [JsonProperty("Parameter")]
        public string[] Parameter { get; private set; }
        [JsonProperty("Interval")]
        public double Interval { get; private set; }
    }
}
