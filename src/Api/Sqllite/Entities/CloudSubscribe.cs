/*
 * Row type for cloud-platform subscriptions stored through sqlite-net. On insert, sqlite-net
 * assigns the integer key id because it is marked as an auto-increment primary key. The other
 * properties map to plain columns, and each is stored exactly as set.
 */
using SQLite;
using System;

namespace ValdeTec.Api.Sqllite.Entities
{
    /// <summary>
    /// 云平台订阅地址
    /// </summary>
    public class CloudSubscribe
    {
        //Id是主键而且自动进行增长；
        [PrimaryKey, AutoIncrement]
        public int id { set; get; }

        /// <summary>
        /// 订阅地址
        /// </summary>
        public string address { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { set; get; }

        public string name { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime expTime { get; set; }

        public string ProviderName { set; get; }
        public string ProviderNameEn { set; get; }
        public string ProviderContact { set; get; }
        public string extend { set; get; }
        public int CloudFactoryId { set; get; }

    }
}
