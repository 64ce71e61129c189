using SQLite;

namespace ValdeTec.Sqllite.Model
{
    /// <summary>
    /// 手机实体类
    /// </summary>
    public class Android
    {
        /// <summary>
        /// 唯一值
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// 设备的唯一码
        /// </summary>
        public string onlyMark { get; set; }

        /// <summary>
        /// 手机标记名，这里会显示在软件的界面上
        /// </summary>
        public string markName { get; set; }

        /// <summary>
        /// 序号，用来排序
        /// </summary>
        public int markNo { get; set; }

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
