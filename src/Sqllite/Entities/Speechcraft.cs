using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    /// <summary>
    /// SpeechcraftGroupId holds a SpeechcraftGroup id by value only. No foreign key is declared, so
    /// deleting a group leaves its rows.
    /// </summary>
    public class Speechcraft
    {
        /// <summary>
        /// 唯一值
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// 话术文本
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 关键词
        /// </summary>
        public string keyword { get; set; }

        /// <summary>
        /// 快捷键。 制作宏
        /// </summary>
        public string hotkey { get; set; }

        /// <summary>
        /// 显示的颜色
        /// </summary>
        public string color { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }

        /// <summary>
        /// 话术分组ID
        /// </summary>
        public int SpeechcraftGroupId { get; set; }
    }
}
