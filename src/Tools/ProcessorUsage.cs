using System.Diagnostics;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 本进程的 CPU 占用
    /// </summary>
    public static class ProcessorUsage
    {
        /// <summary>
        /// 取 500 ms 内本进程占全部核心的百分比（0-100）
        /// </summary>
        public static async Task<double> GetCpuUsageForProcess()
        {
            var startTime = DateTime.UtcNow;
            var startCpuUsage = Process.GetCurrentProcess().TotalProcessorTime;
            // Wall time is measured rather than taken as 500 ms, since the delay can run longer.
            await Task.Delay(500);
            var endTime = DateTime.UtcNow;
            var endCpuUsage = Process.GetCurrentProcess().TotalProcessorTime;
            var cpuUsedMs = (endCpuUsage - startCpuUsage).TotalMilliseconds;
            var totalMsPassed = (endTime - startTime).TotalMilliseconds;
            // Dividing by the core count makes all cores busy equal 100, e.g. 1000 ms CPU in 500
            // ms on 4 cores is 1000 / (4 × 500) × 100 = 50.
            return cpuUsedMs / (Environment.ProcessorCount * totalMsPassed) * 100;
        }
    }
}
