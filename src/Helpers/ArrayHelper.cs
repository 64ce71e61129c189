namespace ValdeTec.Helpers
{
    /// <summary>
    /// 集合工具
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// 复制为新的 List，调用方拿到的是当时的快照
        /// </summary>
        public static List<T> ToLMyist<T>(this IEnumerable<T> source)
        {
            return source == null ? new List<T>() : new List<T>(source);
        }
    }
}
