/*
 * A plain data holder with only auto-properties, so the counts, the pause text and the stop flag
 * keep whatever callers assign, unchecked.
 */
using System.Collections.Generic;
using System.Threading;

namespace ValdeTec.Models
{
    /// <summary>
    /// 正在执行的操作(录制回放/脚本)：一次下发到多台设备的执行记录，停止时用 id 和取消令牌结束它。
    /// </summary>
    public class RecordIngItem
    {
        public string id { get; set; }
        /// <summary>
        /// 执行的文件名(显示在执行卡片上)
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 执行的设备
        /// </summary>
        public List<string> deviceIdSt { get; set; }
        public int selectCount { get; set; }
        public int exectCount { get; set; }
        /// <summary>
        /// 暂停时间："min-max" 或固定秒数
        /// </summary>
        public string ranDomTtime { get; set; }
        public bool isStopRecordOperate { get; set; }
        /// <summary>
        /// Cancelling this source signals every token taken from it, and replacing it through the
        /// setter does not dispose the old one.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSources { get; set; }
    }
}
