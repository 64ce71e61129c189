using SQLite;

namespace ValdeTec.Sqllite.Model
{
    /// <summary>
    /// 分组表
    /// </summary>
    public class DeviceGroup
    {
        /// <summary>
        /// 唯一值
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        /// <summary>
        /// No unique constraint is declared, so two groups may share a name.
        /// </summary>
        public string groupName { get; set; }

        /// <summary>
        /// 该组下的设备，存唯一标志集合  集合转字符串。
        /// </summary>
        public string androidIds { get; set; }

        /// <summary>
        /// 序号，用来排序
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string extend { get; set; }

    }
}
