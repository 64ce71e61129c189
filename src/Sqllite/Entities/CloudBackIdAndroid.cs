using ValdeTec.Sqllite.Model;
using SQLite;

namespace ValdeTec.Sqllite.Entities
{
    /// <summary>
    /// sqlite-net stores this in a table named after the class. The database sets id on insert, so
    /// new rows leave it 0. isOpened starts false.
    /// </summary>
    public class CloudBackIdAndroid
    {
        /// <summary>
        /// 唯一值
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// 对应的云备份设备ID
        /// </summary>
        public int cloudBackId { get; set; }



        /// <summary>
        /// 设备的唯一码
        /// </summary>
        public string android { get; set; }

        /// <summary>
        /// 是否被远程监听
        /// </summary>
        public bool isOpenWhile { get; set; }

        /// <summary>
        /// 是否打开了
        /// </summary>
        public bool isOpened { get; set; } = false;

        /// <summary>
        /// ip
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }


        /// <summary>
        /// 扩展字段
        /// </summary>
        public string extend { get; set; }

    }
}
