/*
 * Runs the long-lived ADB supervision loop for the main window. It first reconnects saved Wi-Fi
 * ADB entries on other ports in background tasks, applies a configured server port, aligns the
 * ANDROID_ADB_SERVER_PORT environment variable and installs uploaded adbkey files. It then loops:
 * start an AdbServer, list devices, start a DeviceMonitor, and poll the monitor about once a
 * second to report vanished devices and call UIMasterControl.ADBConnect. The listing and monitor
 * starts each wait at most about 6 s in 50 ms polls, and a timeout or a monitor error jumps back
 * to the Start label to rebuild everything. AdbClient.AdbServerPort keys AdbServerDic,
 * CurrentMonitorDic and all per-port cleanup, and the method returns when it sees isStop set.
 */
using AdvancedSharpAdbClient;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Wpf.Ui.Mvvm.Contracts;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : INavigationWindow
    {
        //安卓扫描连接核心
        private void StartADBTask()
        {
            // Reconnects saved Wi-Fi ADB entries whose server port differs from the current
            // AdbClient.AdbServerPort; entries on the current port are left to the main loop
            // below. Any failure in this block is swallowed, so the rest of the startup still
            // runs.
            try
            {
                // Distinct ports, kept in list order. Example: with AdbServerPort 6000 and entries
                // on ports 6001, 6001 and 6000, the list ends as [6001].
                List<int> wifiadbPorts = new List<int>();
                if (PublicVar.WIFIADBViewModel != null)
                {
                    foreach (WIFIADBItem item in PublicVar.WIFIADBViewModel.WifiInfoList)
                    {
                        if (item.adbServicePort != AdbClient.AdbServerPort)
                        {
                            if (!wifiadbPorts.Contains(item.adbServicePort))
                            {
                                wifiadbPorts.Add(item.adbServicePort);
                            }
                        }
                    }
                }

                if (wifiadbPorts.Count > 0)
                {
                    foreach (int port in wifiadbPorts)
                    {
                        // Each port gets its own long-running task, and StartADBTask does not wait
                        // for any of them, so these reconnects overlap with the server start that
                        // follows. PortHelper.StopProcess runs with the port before any connect on
                        // it; an exception from it is ignored and the connects still go ahead.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                PortHelper.StopProcess(port, true);
                            }
                            catch (Exception)
                            {

                            }
                            // Several entries can share a port, so every entry whose
                            // adbServicePort matches starts a separate long-running ConnectDevice
                            // task with its wifiAdress; each failure is swallowed on its own.
                            foreach (WIFIADBItem item in PublicVar.WIFIADBViewModel.WifiInfoList)
                            {
                                if (port == item.adbServicePort)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            ADBFactory.ConnectDevice(item.wifiAdress);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }, TaskCreationOptions.LongRunning);
                                }
                            }
                        }, TaskCreationOptions.LongRunning);
                    }
                }
            }
            catch (Exception)
            {

            }

            // State shared by every pass of the restart loop below. The background tasks started
            // there capture these locals, so they carry what those tasks hand back (device list,
            // monitor, completion flags) and the offline device numbers kept from one failed pass
            // to the next.
            bool isFirst = true;
            List<string> otgOffice = new List<string>();
            List<string> cloudOffice = new List<string>();
            bool isCompleStart = false;
            List<DeviceData> deviceschenk = new List<DeviceData>();
            AdbClient adbClient = null;
            DeviceMonitor monitor = null;
            bool isCompleStartMonitor = false;
            bool isnowait = false;
            // When ScrcpyNet.Scrcpy.isNewServerStart is set, ServerAllStart runs once here, before
            // notices are checked and before any ADB work.
            if (ScrcpyNet.Scrcpy.isNewServerStart)
            {
                //点击重启设置按钮，server变量的服务重启 7.7.8
                ScrcpyNet.Scrcpy.ServerAllStart();
            }
            CheckNotice();

            //自定义adb_server_port
            try
            {
                // The configured port is applied only when IsStartAdbServerPort is exactly "1" and
                // StartAdbServerPort parses as an integer. It is set before the
                // environment-variable check and the server start, which both read
                // AdbClient.AdbServerPort.
                int porta = 0;
                if (!string.IsNullOrEmpty(PublicVar.Setting.IsStartAdbServerPort) && PublicVar.Setting.IsStartAdbServerPort == "1" && !string.IsNullOrEmpty(PublicVar.Setting.StartAdbServerPort) 
                    && int.TryParse(PublicVar.Setting.StartAdbServerPort, out porta))
                {
                    // A port already in use is only logged; AdbClient.AdbServerPort is still
                    // switched to it, so a start failure on it is handled by the retry loop below.
                    if (PortHelper.CheckPortInUse(porta))
                    {
                        FlashLogger.Error("端口已被占用，adbport");
                    }
                    AdbClient.AdbServerPort = porta;
                }
            }
            catch (Exception porte)
            {
                FlashLogger.Error(porte.Message, porte);
            }
            //修复adb_server_port 因为系统和手机端adb_server_port不一致导致的问题，重启who
            try
            {
                // ANDROID_ADB_SERVER_PORT is the environment variable adb reads for its server
                // port. When it holds a positive number that differs from AdbClient.AdbServerPort,
                // it is rewritten to the current port and port-holding adb processes are killed.
                // Example: variable 5037, current port 6000, so the variable becomes 6000. A
                // missing or non-numeric value fails TryParse and the step is skipped.
                int oldPort = 0;
                if (int.TryParse(SysEnvironment.GetSysEnvironmentByName("ANDROID_ADB_SERVER_PORT"), out oldPort))
                {
                    if(oldPort > 0)
                    {
                        if (oldPort != AdbClient.AdbServerPort)
                        {
                            //设置系统adb_server_port
                            SysEnvironment.SetSysEnvironment("ANDROID_ADB_SERVER_PORT", $"{AdbClient.AdbServerPort}");
                            List<string> names = new List<string>();
                            List<string> paths = new List<string>();
                            List<string> pids = new List<string>();
                            // The name-based sweep is skipped while StartADBTaskOrderIsRuningDic
                            // has any entries; the port-based sweep that follows runs either way.
                            if (StartADBTaskOrderIsRuningDic.Count == 0)
                            {
                                //try kill adb from process name
                                try
                                {
                                    // Looks at every process named adb that
                                    // PortHelper.GetProcessPorts reports with at least one port.
                                    // Only those whose executable is not the app's own adb
                                    // (UIMasterControl.adbPath plus name plus .exe) and not under
                                    // PublicVar.AppPath are recorded in names, paths and pids, but
                                    // the kill below applies to every such process, including the
                                    // app's own adb.
                                    Process[] procs = Process.GetProcessesByName("adb");
                                    for (int i = 0; i < procs.Length; i++)
                                    {
                                        Process proc = procs[i];
                                        List<int> ports = PortHelper.GetProcessPorts(proc.Id.ToString());
                                        if (ports != null && ports.Count > 0)
                                        {
                                            if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                            {

                                            }
                                            else
                                            {
                                                // Processes whose name contains "valdetec" or
                                                // "ADBCheck", or whose path lies inside the app
                                                // folder, are left out of the lists.
                                                if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase)
                                                && !proc.MainModule.FileName.Contains(PublicVar.AppPath))
                                                {
                                                    // Each list is de-duplicated on its own: two foreign
                                                    // adb.exe copies in different folders add one name,
                                                    // two paths and two pids.
                                                    if (!names.Contains(proc.ProcessName + ".exe"))
                                                    {
                                                        names.Add(proc.ProcessName + ".exe");
                                                    }
                                                    if (!paths.Contains(proc.MainModule.FileName))
                                                    {
                                                        paths.Add(proc.MainModule.FileName);
                                                    }
                                                    if (!pids.Contains(proc.Id.ToString()))
                                                    {
                                                        pids.Add(proc.Id.ToString());
                                                    }
                                                }

                                            }
                                            try
                                            {

                                                // The current process is never killed.
                                                // WaitForExit(2000) gives each killed process up to
                                                // 2 s to exit before the next one is handled; a
                                                // failed kill is ignored.
                                                Process current = Process.GetCurrentProcess();
                                                if (proc.Id != current.Id)
                                                {
                                                    proc.Kill();
                                                    proc.WaitForExit(2000);
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }

                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }



                            // Second sweep by port rather than by name: PortHelper.GetPidByPort
                            // receives a not-yet-started cmd.exe Process with redirected streams
                            // and no window, plus the server port, and each returned id goes
                            // through the same record-and-kill steps as above, whatever its
                            // process name.
                            try
                            {
                                // Kill all adb servers listening on the adb server port
                                List<int> pidsx = PortHelper.GetPidByPort(new Process()
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = "cmd.exe",
                                        UseShellExecute = false,
                                        RedirectStandardError = true,
                                        RedirectStandardInput = true,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true,
                                    }
                                }, AdbClient.AdbServerPort);
                                if (pidsx.Count != 0)
                                {

                                    foreach (int pid in pidsx)
                                    {
                                        // Process.GetProcessById throws when the id no longer
                                        // exists, for example because the name sweep already
                                        // killed it; the per-id catch skips that id and moves on.
                                        try
                                        {

                                            Process proc = Process.GetProcessById(pid);
                                            if (proc != null)
                                            {
                                                if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                                {

                                                }
                                                else
                                                {
                                                    if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase)
                                            && !proc.MainModule.FileName.Contains(PublicVar.AppPath))
                                                    {
                                                        if (!names.Contains(proc.ProcessName + ".exe"))
                                                        {
                                                            names.Add(proc.ProcessName + ".exe");
                                                        }
                                                        if (!paths.Contains(proc.MainModule.FileName))
                                                        {
                                                            paths.Add(proc.MainModule.FileName);
                                                        }
                                                        if (!pids.Contains(proc.Id.ToString()))
                                                        {
                                                            pids.Add(proc.Id.ToString());
                                                        }
                                                    }

                                                }
                                                try
                                                {

                                                    Process current = Process.GetCurrentProcess();
                                                    if (proc.Id != current.Id)
                                                    {
                                                        proc.Kill();
                                                        proc.WaitForExit(2000);
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                       }catch
                                        {

                                        }
                                       
                                    }


                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }


            // Installs uploaded key files into UIUpload.adbkeyDic before the first server start.
            // For adbkey and adbkey.pub, the current file is first renamed to the time in
            // yyyyMMdd_HHmm_ss form followed by the file name, which frees the target name because
            // File.Move does not overwrite; then the upload is moved into place.
            try
            {
                if (FileHelper.Instance.ExistsFile(UIUpload.adbkeyUpload))
                {
                    try
                    {
                        string date = UIUpload.adbkeyDic;
                        string backAdbkey = Path.Combine(date,
                                DateTime.Now.ToString("yyyyMMdd_HHmm_ss") + "adbkey");
                        string adbkey = Path.Combine(date, "adbkey");
                        // 记得备份原文件
                        File.Move(adbkey, backAdbkey);//备份原文件
                        // Runs only if the backup move succeeded. If there is no current adbkey to
                        // back up, the first Move throws, the upload stays where it is and only
                        // the log entry records it.
                        File.Move( UIUpload.adbkeyUpload, adbkey);//移动
                    }
                    catch (Exception ex)
                    {
                        FlashLogger.Error("backup fail " + UIUpload.adbkeyUpload + " " + ex.Message, ex);
                    }
                }

                if (FileHelper.Instance.ExistsFile(UIUpload.adbkeyPubUpload))
                {
                    try
                    {
                        string date = UIUpload.adbkeyDic;
                        string backAdbkey = Path.Combine(date,
                                DateTime.Now.ToString("yyyyMMdd_HHmm_ss") + "adbkey.pub");
                        string adbkey = Path.Combine(date, "adbkey.pub");
                        // 记得备份原文件
                        File.Move(adbkey, backAdbkey);//备份原文件
                        // Same order as for adbkey: a failed backup of adbkey.pub leaves the
                        // uploaded public key unmoved.
                        File.Move( UIUpload.adbkeyPubUpload, adbkey);//移动
                    }
                    catch (Exception ex)
                    {
                        FlashLogger.Error("backup fail " + UIUpload.adbkeyPubUpload + " " + ex.Message, ex);
                    }
                }


            }
            catch (Exception)
            {

            }



            // Restart point: each goto Start below lands here and begins a new pass that restarts
            // the server, the device listing and the monitor, while the locals declared above keep
            // their values.
            Start:

            while (true)
            {
                // isStop is checked at the top of every pass and again inside the retry and
                // connect loops; seeing it set ends the method.
                if (isStop)
                {
                    return;
                }
                // isAdbRuning stays false from here until the server, device listing and monitor
                // are all up; it is set true just before the polling loop.
                isAdbRuning = false;
                // Declared per pass, so every pass starts with isNodemon false and only toggles it
                // after an error code -1 failure.
                bool isNodemon = false;
                // Retries the server start with no delay until it succeeds and reaches break, or
                // sees isStop after a failure.
                while (true)
                {
                    try
                    {
                        // The previous AdbServer for this port is dropped from AdbServerDic before
                        // a new one is made, and the new one is added only after StartServer
                        // returns without throwing, so after a failed attempt the dictionary has
                        // no entry for the port.
                        AdbServer lastServerd;
                        AdbServerDic.TryRemove(AdbClient.AdbServerPort, out lastServerd);

                        AdbServer server = new AdbServer();
                        //7.16危险增加锁逻辑后，执行adb服务发现该处阻塞不住，暂时无法定位问题，做最后的防卫，
                        //每次执行，都重新执行，并杀死端口和执行进程进行了
                        server.StartServer(AdbClient.AdbServerPort, ADBPath, restartServerIfNewer: true, isNodemon);
                        AdbServerDic.TryAdd(AdbClient.AdbServerPort, server);
                    }
                    catch (Exception error)
                    {
                        // A failure after shutdown has begun returns at once, without any process
                        // cleanup.
                        if (isStop)
                        {
                            return;
                        }
                        FlashLogger.Error(error.Message, error);
                        List<string> names = new List<string>();
                        List<string> paths = new List<string>();
                        List<string> pids = new List<string>();

                        // Same conflict sweep as the environment-variable step: port-holding adb
                        // processes are recorded if foreign and killed, unless
                        // StartADBTaskOrderIsRuningDic has entries.
                        if (StartADBTaskOrderIsRuningDic.Count == 0)
                        {
                            //try kill adb from process name
                            try
                            {
                                Process[] procs = Process.GetProcessesByName("adb");
                                for (int i = 0; i < procs.Length; i++)
                                {
                                    Process proc = procs[i];

                                    List<int> ports = PortHelper.GetProcessPorts(proc.Id.ToString());
                                    if (ports != null && ports.Count > 0)
                                    {
                                        if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                        {

                                        }
                                        else
                                        {
                                            if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase)
                                    && !proc.MainModule.FileName.Contains(PublicVar.AppPath))
                                            {
                                                if (!names.Contains(proc.ProcessName + ".exe"))
                                                {
                                                    names.Add(proc.ProcessName + ".exe");
                                                }
                                                if (!paths.Contains(proc.MainModule.FileName))
                                                {
                                                    paths.Add(proc.MainModule.FileName);
                                                }
                                                if (!pids.Contains(proc.Id.ToString()))
                                                {
                                                    pids.Add(proc.Id.ToString());
                                                }
                                            }

                                        }
                                        try
                                        {

                                            Process current = Process.GetCurrentProcess();
                                            if (proc.Id != current.Id)
                                            {
                                                proc.Kill();
                                                proc.WaitForExit(2000);
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                }
                            }
                            catch (Exception)
                            {

                            }
                        }



                        // Port-based sweep again; it runs whether or not the name sweep ran.
                        try
                        {
                            // Kill all adb servers listening on the adb server port
                            List<int> pidsx = PortHelper.GetPidByPort(new Process()
                            {
                                StartInfo = new ProcessStartInfo()
                                {
                                    FileName = "cmd.exe",
                                    UseShellExecute = false,
                                    RedirectStandardError = true,
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true,
                                }
                            }, AdbClient.AdbServerPort);
                            if (pidsx.Count != 0)
                            {

                                foreach (int pid in pidsx)
                                {
                                    try
                                    {

                                        Process proc = Process.GetProcessById(pid);
                                        if (proc != null)
                                        {
                                            if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                            {

                                            }
                                            else
                                            {
                                                if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase)
                                    && !proc.MainModule.FileName.Contains(PublicVar.AppPath))
                                                {
                                                    if (!names.Contains(proc.ProcessName + ".exe"))
                                                    {
                                                        names.Add(proc.ProcessName + ".exe");
                                                    }
                                                    if (!paths.Contains(proc.MainModule.FileName))
                                                    {
                                                        paths.Add(proc.MainModule.FileName);
                                                    }
                                                    if (!pids.Contains(proc.Id.ToString()))
                                                    {
                                                        pids.Add(proc.Id.ToString());
                                                    }
                                                }

                                            }
                                            try
                                            {

                                                Process current = Process.GetCurrentProcess();
                                                if (proc.Id != current.Id)
                                                {
                                                    proc.Kill();
                                                    proc.WaitForExit(2000);
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    } catch 
                                    {

                                    }
                                }
                            
                            }
                        }
                        catch (Exception)
                        {

                        }

                        

                        // The conflict report is raised only when at least one foreign process was
                        // recorded and CheckIsCompleUI(6000) returns true; APIAdapter.ADBConflict
                        // is called on the UI thread and its failures are swallowed.
                        if (names.Count > 0 && CheckIsCompleUI(6000))
                        {
                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                            {
                                try
                                {
                                    ValdeTec.Api.Common.APIAdapter.ADBConflict(names, paths, pids, AdbClient.AdbServerPort);
                                }
                                catch (Exception)
                                {

                                }

                            });
                        }

                        // A message containing error code -1 flips isNodemon, so while that error
                        // repeats the attempts alternate StartServer modes: false, true, false and
                        // so on. Any other error is shown to the user and isNodemon keeps its
                        // value.
                        if (error.Message.Contains("error code -1"))
                        {
                            Console.WriteLine("begin nodemon");
                            isNodemon = !isNodemon;
                        }
                        else
                        {
                            try
                            {
                                PublicVar.ShowMeg(error.Message);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // Back to the top of the retry loop for another StartServer attempt; the
                        // break below is reached only after a successful start.
                        continue;
                    }
                    break;
                }
                // Called once per pass after the server is up, before any device is listed.
                UIMasterControl.RemoveDeviceBroken();




                //开始

                Console.WriteLine("beggin ifFirst");
                // Lists devices on a background task and waits by polling, so a hung server cannot
                // block this thread forever. isCompleStart is set even when GetDevices throws,
                // leaving deviceschenk as an empty list.
                isCompleStart = false;
                deviceschenk = new List<DeviceData>();
                adbClient = new AdbClient();
                Task.Run(() =>
                {
                    try
                    {
                        deviceschenk = adbClient.GetDevices();
                    }
                    catch (Exception)
                    {

                    }
                    isCompleStart = true;
                });
                // Polls every 50 ms; the test is currentMs > 6000, so the wait gives up on the
                // 121st poll (6050 ms) and jumps to Start, which restarts the server.
                int currentMs = 0;
                int totalMs = 6000;
                while (!isCompleStart)
                {
                    System.Threading.Thread.Sleep(50);
                    currentMs += 50;
                    if (currentMs > totalMs)
                    {

                        Console.WriteLine("beggin DeviceMonitor fail");
                        goto Start;
                    }
                }
                // First pass only: if devices were returned and none is Online (for example 3
                // devices, all offline or unauthorized, gives a count of 3 equal to the total 3),
                // port-holding adb processes are killed, PortHelper.StopProcess is called for the
                // server port and the loop starts over. An empty list skips this. Because isFirst
                // is cleared first, this happens at most once per call.
                if (isFirst)
                {
                    isFirst = false;
                    if (deviceschenk.Count != 0)
                    {

                        if (deviceschenk.Where(x => x.State != AdvancedSharpAdbClient.DeviceState.Online).Count() == deviceschenk.Count)
                        {

                            // This sweep kills without the foreign-process filter and records
                            // nothing, so no conflict report follows it.
                            if (StartADBTaskOrderIsRuningDic.Count == 0)
                            {
                                //try kill adb from process name
                                Process[] procs = Process.GetProcessesByName("adb");
                                for (int i = 0; i < procs.Length; i++)
                                {
                                    Process proc = procs[i];
                                    List<int> ports = PortHelper.GetProcessPorts(proc.Id.ToString());
                                    if (ports != null && ports.Count > 0)
                                    {
                                        try
                                        {
                                            Process current = Process.GetCurrentProcess();
                                            if (proc.Id != current.Id)
                                            {
                                                proc.Kill();
                                                proc.WaitForExit(2000);
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                }
                            }

                            PortHelper.StopProcess(AdbClient.AdbServerPort);
                            // continue goes to the next pass of the outer loop, which checks
                            // isStop and starts the server again.
                            continue;
                        }
                    }
                }

                // Starts the DeviceMonitor on a background task with the same 6 s poll-and-timeout
                // scheme as the device listing; the monitor connects to PublicVar.AdbHost and
                // PublicVar.AdbPort.
                monitor = null;
                isCompleStartMonitor = false;
                isnowait = false;
                Task.Run(() =>
                {
                    try
                    {
                        monitor = new DeviceMonitor(new AdbSocket(PublicVar.AdbHost, PublicVar.AdbPort));
                        monitor.Start();
                    }
                    catch (Exception e)
                    {
                        // isnowait is set only after the wait below has timed out, so this branch
                        // handles a start that fails after the main thread moved on: it clears
                        // isAdbRuning, stops the process on the server port, logs and clears
                        // isnowait. A failure within the wait does nothing here; if construction
                        // failed, monitor stays null and the first read of monitor.Devices below
                        // throws, sending the pass through the error cleanup.
                        if (isnowait)
                        {
                            isAdbRuning = false;

                            PortHelper.StopProcess(AdbClient.AdbServerPort);
                            Console.WriteLine("isnowait stop DeviceMonitor reconnect ->" + e.Message);
                            FlashLogger.Error("isnowait stop DeviceMonitor reconnect ->" + e.Message);
                            isnowait = false;
                        }
                      
                    }
                    // Set whether or not the start threw, so the wait below ends as soon as this
                    // task finishes.
                    isCompleStartMonitor = true;
                });
                int currentMs2 = 0;
                int totalMs2 = 6000;
                //老阻断的问题，就是说断连的时候，monitor了无法结束，发现直接切掉adb.exe进程，就会结束处于等待monitor了
                while (!isCompleStartMonitor)
                {
                    System.Threading.Thread.Sleep(50);
                    currentMs2 += 50;
                    // Same limit as the device listing: 121 polls of 50 ms. isnowait is raised
                    // before jumping, so a late failure in the task above still stops the process
                    // on the port.
                    if (currentMs2 > totalMs2)
                    {
                        isnowait = true;

                        Console.WriteLine("beggin DeviceMonitor2 fail");
                        goto Start;
                    }
                }

                // The new monitor replaces any earlier one for this port in CurrentMonitorDic; it
                // is stored only after its start task has finished.
                DeviceMonitor lastMonitor;
                CurrentMonitorDic.TryRemove(AdbClient.AdbServerPort, out lastMonitor);
                CurrentMonitorDic.TryAdd(AdbClient.AdbServerPort, monitor);

                // isFirst was already cleared on the first pass, so this block runs on every pass
                // that reaches it; on the first pass otgOffice and cloudOffice are still empty and
                // nothing is queued.
                if (!isFirst)
                {
                    isFirst = false;
                    if (otgOffice.Count > 0)
                    {
                        // Device numbers recorded by the last error cleanup are re-added on a
                        // background task, one every 50 ms; for example 4 numbers take at least
                        // 200 ms. A failure stops the rest of the list. The lists are cleared only
                        // at the next error, not here.
                        Task.Run(async () =>
                        {
                            try
                            {
                                foreach (string item in otgOffice)
                                {
                                    DeviceCounterOTG.AddToDevices(item, AdbClient.AdbServerPort);
                                    await Task.Delay(50);
                                }
                            }
                            catch (Exception)
                            {

                            }

                        });
                    }

                    if (cloudOffice.Count > 0)
                    {
                        // Cloud numbers come from the same offline phones as the OTG ones, read
                        // from CloudDeviceNum instead of DeviceNum.
                        Task.Run(async () =>
                        {
                            try
                            {
                                foreach (string item in cloudOffice)
                                {
                                    DeviceCounterCloud.AddToDevices(item, AdbClient.AdbServerPort);
                                    await Task.Delay(50);
                                }
                            }
                            catch (Exception)
                            {

                            }

                        });
                    }

                }

                // isFirstConnect makes the first poll after each monitor start connect devices in
                // a set order; later polls connect every listed device.
                bool isFirstConnect = true;
                isAdbRuning = true;
                Console.WriteLine("isAdbRuning success");
                // lastData holds the previous poll's device list and starts empty for each
                // monitor, so the first poll reports no disconnections.
                List<DeviceData> lastData = new List<DeviceData>();
                while (true)
                {



                    try
                    {

                        // Devices is copied first; an error stored in monitor.Ex is then rethrown
                        // so it goes through the same cleanup as any other failure in this loop.
                        List<DeviceData> currentDeviceData = monitor.Devices.ToList();
                        if (monitor.Ex != null)
                        {
                            throw monitor.Ex;
                        }
                        // Devices are matched by Name. Example: previous poll A and B, current
                        // poll B and C, so DeviceDisconnected is called for A only; C is handled
                        // by the connect loop.
                        foreach (DeviceData lastItem in lastData.Where(x => !currentDeviceData.Select(y => y.Name).Contains(x.Name)).ToArray())
                        {
                            DeviceDisconnected(lastItem);
                        }
                        lastData = currentDeviceData;
                        if (isFirstConnect)
                        {
                            // First-poll order: Online devices whose Name is longer than 10
                            // characters go first, sorted by Product, then every device that is
                            // not Online. Online devices with a Name of 10 characters or fewer are
                            // skipped here and first connected on the next poll.
                            isFirstConnect = false;

                            //没有认证的，增加每秒强杀一次，这样就线程一定不会等待，连接上设备了
                            CheckNoUnauthorized(AdbClient.AdbServerPort);

                            //0109mini第一次连接可能会失败，检测这次连接，的设备且，又没有connectdevice入库的，且队列中，
                            //就来一个强制入库不论是什么状态都连，这个时候设备一定在队列里，并且进行连接

                            //先texflag的，再正常机器性能模式
                            foreach (DeviceData deviceData in currentDeviceData.Where(x => x.State == DeviceState.Online && x.Name.Length > 10)
                             .OrderBy(x => x.Product))
                            {
                                // isStop is checked before every device so a shutdown does not
                                // wait for the rest of the list; the 10 ms sleep spaces out
                                // ADBConnect calls, and each device's failure is only written to
                                // the console.
                                if (isStop)
                                {
                                    return;
                                }
                                try
                                {
                                    UIMasterControl.ADBConnect(deviceData);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.Message);
                                }
                                Thread.Sleep(10);
                            }

                            foreach (DeviceData deviceData in currentDeviceData.Where(x => x.State != DeviceState.Online))
                            {
                                if (isStop)
                                {
                                    return;
                                }
                                try
                                {
                                    UIMasterControl.ADBConnect(deviceData);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.Message);
                                }
                                Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            // Every later poll calls UIMasterControl.ADBConnect for every listed
                            // device, so it is called again for devices already connected, roughly
                            // once a second plus 10 ms per device.
                            foreach (DeviceData deviceData in currentDeviceData)
                            {
                                if (isStop)
                                {
                                    return;
                                }
                                try
                                {
                                    UIMasterControl.ADBConnect(deviceData);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.Message);
                                }
                                Thread.Sleep(10);
                            }
                        }

                        //设备连接过程中，监控等待直接杀
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the poll, including a rethrown monitor.Ex or a null
                        // monitor, ends up here; when isStop is set the cleanup is skipped.
                        isAdbRuning = false;

                        if (!isStop)
                        {
                            // Tears down what is tied to this port: the monitor entry, the
                            // ADBFactory client and the phones. The offline device numbers are
                            // read from UIMasterControl.devicePhoneDic before RemoveAllPhone is
                            // called.
                            DeviceMonitor lastMonitor1;
                            CurrentMonitorDic.TryRemove(AdbClient.AdbServerPort, out lastMonitor1);

                            ADBFactory.RemoveAdbClient(AdbClient.AdbServerPort);
                            otgOffice.Clear();
                            cloudOffice.Clear();
                            // With isNoAutoConnectWifi set, both lists stay empty and nothing is
                            // re-added after the restart; otherwise only phones on this port that
                            // are not online are kept.
                            if (!isNoAutoConnectWifi)
                            {
                                otgOffice = UIMasterControl.devicePhoneDic.Where(x => x.Value.adbServicePort == AdbClient.AdbServerPort && !x.Value.IsOnline).Select(x => x.Value.DeviceNum).ToList();
                                cloudOffice = UIMasterControl.devicePhoneDic.Where(x => x.Value.adbServicePort == AdbClient.AdbServerPort && !x.Value.IsOnline).Select(x => x.Value.CloudDeviceNum).ToList();
                            }


                            UIMasterControl.RemoveAllPhone(AdbClient.AdbServerPort);
                            MainWindow.DeviceOffice.Clear();
                            List<string> names = new List<string>();
                            List<string> paths = new List<string>();
                            List<string> pids = new List<string>();
                            // Conflict sweep without killing: adb processes are only recorded
                            // here, and unlike the earlier sweeps the filter does not exclude
                            // executables under PublicVar.AppPath.
                            if (StartADBTaskOrderIsRuningDic.Count == 0)
                            {
                                //try kill adb from process name
                                try
                                {
                                    Process[] procs = Process.GetProcessesByName("adb");
                                    for (int i = 0; i < procs.Length; i++)
                                    {
                                        Process proc = procs[i];
                                        List<int> ports = PortHelper.GetProcessPorts(proc.Id.ToString());
                                        if (ports != null && ports.Count > 0)
                                        {
                                            if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                            {

                                            }
                                            else
                                            {
                                                if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    if (!names.Contains(proc.ProcessName + ".exe"))
                                                    {
                                                        names.Add(proc.ProcessName + ".exe");
                                                    }
                                                    if (!paths.Contains(proc.MainModule.FileName))
                                                    {
                                                        paths.Add(proc.MainModule.FileName);
                                                    }
                                                    if (!pids.Contains(proc.Id.ToString()))
                                                    {
                                                        pids.Add(proc.Id.ToString());
                                                    }
                                                }

                                            }
                                        }

                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }



                            // Port-based lookup, again record only; nothing found here is killed.
                            try
                            {
                                // Kill all adb servers listening on the adb server port
                                List<int> pidsx = PortHelper.GetPidByPort(new Process()
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = "cmd.exe",
                                        UseShellExecute = false,
                                        RedirectStandardError = true,
                                        RedirectStandardInput = true,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true,
                                    }
                                }, AdbClient.AdbServerPort);
                                if (pidsx.Count != 0)
                                {

                                    foreach (int pid in pidsx)
                                    {
                                        try
                                        {
                                            Process proc = Process.GetProcessById(pid);
                                            if (proc != null)
                                            {
                                                if (proc.MainModule.FileName.Equals(Path.Combine(UIMasterControl.adbPath, proc.ProcessName + ".exe")))
                                                {

                                                }
                                                else
                                                {
                                                    if (!proc.ProcessName.Contains("valdetec", StringComparison.OrdinalIgnoreCase) && !proc.ProcessName.Contains("ADBCheck", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        if (!names.Contains(proc.ProcessName + ".exe"))
                                                        {
                                                            names.Add(proc.ProcessName + ".exe");
                                                        }
                                                        if (!paths.Contains(proc.MainModule.FileName))
                                                        {
                                                            paths.Add(proc.MainModule.FileName);
                                                        }
                                                        if (!pids.Contains(proc.Id.ToString()))
                                                        {
                                                            pids.Add(proc.Id.ToString());
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }



                            // Here the report is sent even when names is empty, as long as
                            // CheckIsCompleUI(6000) returns true; it runs on the UI thread and its
                            // failures are swallowed.
                            if (CheckIsCompleUI(6000))
                            {
                                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                                {
                                    try
                                    {
                                        ValdeTec.Api.Common.APIAdapter.ADBConflict(names, paths, pids, AdbClient.AdbServerPort);
                                    }
                                    catch (Exception)
                                    {

                                    }

                                });

                            }
                            // The error is logged and control jumps to Start, which restarts the
                            // server and monitor; the re-add lists built above are used once the
                            // new monitor has started.
                            FlashLogger.Error(ex.Message, ex);
                            goto Start;
                        }

                    }
                }



              
            }
        }
    }
}
