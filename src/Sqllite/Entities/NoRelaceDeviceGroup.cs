/*
 * Table holding one device onlyMark string per auto-numbered row.
 */
using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    public class NoRelaceDeviceGroup
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }
        public string onlyMark { get; set; }
    }
}
