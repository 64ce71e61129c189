namespace ValdeTec.Tools
{
    /// <summary>
    /// 系统（计算机级）环境变量读写，例如 ANDROID_ADB_SERVER_PORT
    /// </summary>
    public static class SysEnvironment
    {
        public static string GetSysEnvironmentByName(string name)
        {
            // Machine level only, so a user or process variable of the same name is not seen; null
            // when unset.
            return Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
        }

        /// <summary>
        /// 写入计算机级变量（需要管理员权限，失败时抛出），并通知其他程序环境已变化
        /// </summary>
        public static void SetSysEnvironment(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Machine);
        }
    }
}
