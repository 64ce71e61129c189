/*
 * Table of named groups with a sort value that defaults to zero.
 */
using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    public class SpeechcraftGroup
    {

        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        public string name { get; set; }

        public int sort { get; set; } = 0;
    }
}
