/*
 * Table of auto-numbered rows, each holding a single string value.
 */
using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    public class SettingModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string value { get; set; }
    }
}
