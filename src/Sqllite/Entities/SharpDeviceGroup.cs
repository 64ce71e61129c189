/*
 * Table rows pairing a name with a backId, keyed by an auto-increment id.
 */
using ValdeTec.Sqllite.Model;
using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    public class SharpDeviceGroup
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }
        public int backId { get; set; }
        public string name { get; set; }
    }
}
