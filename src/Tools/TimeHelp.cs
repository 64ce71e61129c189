namespace ValdeTec.Tools
{
    /// <summary>
    /// 时间转换
    /// </summary>
    public static class TimeHelp
    {
        /// <summary>
        /// 时间转 Unix 时间戳（毫秒），用作列表项的 id
        /// </summary>
        public static long ConvertDateTimeToInt(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }
    }
}
