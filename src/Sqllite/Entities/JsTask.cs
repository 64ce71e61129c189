/*
 * Table entity for a task with its file, cycle count and device, task and success counters, plus
 * JsTaskUpdate, a plain carrier of an id, a success flag and a callback that Session creates no
 * table for.
 */
using SQLite;
using System;

namespace ValdeTec.Sqllite.Entities
{
    public class JsTask
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        /// <summary>
        /// Stored as ticks because Session opens both of its connections with storeDateTimeAsTicks.
        /// </summary>
        public DateTime createTime { get; set; }

        public string name { get; set; }

        public string fileName { get; set; }

        /// <summary>
        /// 循环次数
        /// </summary>
        public int cyclesNumber { get; set; }

        /// <summary>
        /// 总的设备个数
        /// </summary>
        public int deviceCount { get; set; }

        /// <summary>
        /// 总的任务数
        /// </summary>
        public int taskCount { get; set; }

        public bool isIng { get; set; }

        /// <summary>
        /// 成功的个数
        /// </summary>
        public int successCount { get; set; }

        /// <summary>
        /// 回调地址
        /// </summary>
        public string callback { get; set; }

        public string par { get; set; }

        public string savePath { get; set; }
    }


    public class JsTaskUpdate
    {
        public int id { get; set; }
        public bool isSuccess { get; set; }

        public string callback { get; set; }
    }
}
