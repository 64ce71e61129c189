/*
 * Holds the main window's process-wide state as static fields, shared by every part of the partial
 * class and reachable without an instance: OEM settings, script and logo paths, the adb location
 * and port, per-device dictionaries and assorted flags. Several collections are
 * ConcurrentDictionary or ConcurrentQueue, so they can be used from background tasks as well as
 * the UI thread. CpuDrop starts a background loop that samples this process's CPU usage and calls
 * SetAllSetQuality when usage crosses MaxCpu or MinCpu, recording the current mode in
 * isChangeSendAllPhoneRefush and isDrop.
 */
using log4net;
using Microsoft.Extensions.Configuration;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using Wpf.Ui.Mvvm.Contracts;
using static ValdeTec.UIHandle.UIMasterControl;
using MessageBox = System.Windows.MessageBox;
using ValdeTec.UIHandle;
using System.IO;
using ValdeTec.Tools;
using AdvancedSharpAdbClient;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using ValdeTec.Views.Pages;
using Wpf.Ui.Controls.Interfaces;
using Application = System.Windows.Application;
using ValdeTec.Api.Common;
using SQLitePCL;
using ValdeTec.Models;
using Image = System.Windows.Controls.Image;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Label = System.Windows.Controls.Label;
using AdvancedSharpAdbClient.Models;

namespace ValdeTec.Views.Windows
{
    public partial class MainWindow : UiWindow, INavigationWindow
    {


        public static bool isOemQian = false;


        public static ConcurrentDictionary<string, string> oemDicInfo = new ConcurrentDictionary<string, string>();

        public static String AutoJsPath = "Scripts";
        public static String BatPath = "Scripts";
        public static String RecordOperate = "Scripts";
        public static String RecordSuffix = ".App";
        public static String OEMPath = "oem";
        /// <summary>
        /// A fixed literal rather than one built from OEMPath, so changing OEMPath at run time does
        /// not move this path.
        /// </summary>
        public static String LogoTop = "oem\\logo.png";
        public static bool isLogin = false;


        public static int h265MaxCount = 60;


        /// <summary>
        /// Copied once during type initialisation; later changes to AdbClient.AdbServerPort are not
        /// reflected here.
        /// </summary>
        public static int ANDROID_ADB_SERVER_PORT = AdbClient.AdbServerPort;

        public static bool isLimit = false;

        public static bool isOrientationAdb = false;

        static bool isExit = false;


        public static bool isSupportSharedBuff = true;


        public static bool IsOperateMark = false;


        public static ConcurrentDictionary<string, bool> StatisticsConnectSuccessDic = new ConcurrentDictionary<string, bool>();

        private static readonly object lockerAbility = new object();

        public static int isUploadMax2GetAbilityCount = 0;
        public static bool isUploadMax2GetAbility = false;

        public static DateTime StatisticsTime = DateTime.Now;



        public static bool isAdbRuning = false;

        /// <summary>
        /// Resolved once against PublicVar.AppPath, giving the adb.exe inside the application's
        /// tools folder.
        /// </summary>
        public static readonly string ADBPath = Path.Combine(PublicVar.AppPath, "tools\\adb.exe");












        public static ConcurrentDictionary<string, int> DeviceOffice = new ConcurrentDictionary<string, int>();


        public static bool isShowCheckADBDevices = true;





        public static string adbkeyMd5Back = "";
        public static string adbkeyPubMd5Back = "";

        public static bool IsCheckNoUnauthorized = true;


        public static ConcurrentDictionary<int, DeviceMonitor> CurrentMonitorDic = new();




        public static ConcurrentDictionary<int, AdbServer> AdbServerDic = new ConcurrentDictionary<int, AdbServer>();








        public static bool isNoAutoConnectWifi = false;

        static object lockstart = new object();



        public static ConcurrentDictionary<int, bool> StartADBTaskOrderIsRuningDic = new();


        public static object deviceObj = new();

        public static bool isShutdownOneIng = false;


        public static ConcurrentQueue<string> CheckUsbOtgDevice = new();


        public static bool isChangeSendAllPhoneRefush = false;
        public static bool isDrop = false;
        /// <summary>
        /// MaxCpu and MinCpu form a band: usage must climb above 95 to enter the reduced mode and
        /// fall below 80 to leave it, so readings in between keep the current mode.
        /// </summary>
        public static int MaxCpu = 95;
        public static int MinCpu = 80;

        public static bool isStop = false;
        public static void CpuDrop()
        {
            StartTaskVoid(async (a) =>
            {
                while (true)
                {
                    try
                    {

                        CurrentCpu = await ProcessorUsage.GetCpuUsageForProcess();

                        // Both branches cannot fire in one pass, because after the first sets the
                        // flag the second needs usage under MinCpu, which a value above MaxCpu
                        // cannot be. Example: 97 sets the flag and isDrop, 88 changes nothing, 75
                        // clears both.
                        if (CurrentCpu > MaxCpu && !isChangeSendAllPhoneRefush)
                        {
                            // The flag is set before SetAllSetQuality is called, so the call
                            // happens once per crossing rather than on every sample above the
                            // threshold.
                            isChangeSendAllPhoneRefush = true;
                            SetAllSetQuality();
                            isDrop = true;
                        }

                        if (CurrentCpu < MinCpu && isChangeSendAllPhoneRefush)
                        {
                            isChangeSendAllPhoneRefush = false;
                            SetAllSetQuality();
                            isDrop = false;
                        }

                        await Task.Delay(2000);
                    }
                    catch (Exception ex)
                    {
                        // A failed sample is logged and retried after one second instead of the
                        // usual two; the loop never exits.
                        FlashLogger.Error(ex.Message, ex);
                        Thread.Sleep(1000);
                    }
                }



            }, "CpuDrop");
        }


        public static ConcurrentDictionary<string, ConcurrentDictionary<string, Process>> BAthPathName = new();



        public static bool isUseTextChanged = true;


        public static bool CurrentIsPanelRight = false;



        public static bool CurrentIsActivated = false;


        static bool IsRet = false;

        public static bool isUpdateForBack = false;


    }
}
