namespace ValdeTec.Models
{
    /// <summary>
    /// 编号实体
    /// </summary>
    public struct NumberItem
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public int Number { get; set; }
    }
   
}
