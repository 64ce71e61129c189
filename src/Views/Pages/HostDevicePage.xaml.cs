/*
 * Shows one mirrored device on a page and turns input on that page into device commands through
 * UIMasterControl.Instance. The page places a D3D image source in the viewbox and gives it to the
 * device's running decoder as its drawing target. It sizes that view for windowed, full-screen and
 * rotated layouts. Mouse positions are divided by the grid size to get 0..1 values, rotated to
 * match the device and sent to a target list chosen by batch-sync and host_display_mode rules.
 * While a mapping file runs, mouse buttons go into HandleGameKeyDown/HandleGameKeyUp as the keys
 * F13 to F17, so keys and buttons share one lookup. A one-second timer drives action recording,
 * and Close tears everything down, guarded by isClose.
 */
using Wpf.Ui.Controls;
using Wpf.Ui.Common.Interfaces;
using Wpf.Ui.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ValdeTec.Api;
using ValdeTec.Api.Decode;
using ValdeTec.Api.FFmpeg;
using ValdeTec.FFmpeg;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.ScrcpyNet;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Windows;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Wpf.Ui;
using Wpf.Ui.Controls.Interfaces;
using static System.Net.Mime.MediaTypeNames;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using DataObject = System.Windows.DataObject;
using FileInfo = ValdeTec.Model.FileInfo;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using ClickNode = ValdeTec.ScrcpyNet.GameKeyboard.ClickNode;
using KeyMapNode = ValdeTec.ScrcpyNet.GameKeyboard.KeyMapNode;
using KeyMapNodeType = ValdeTec.ScrcpyNet.GameKeyboard.KeyMapNodeType;
using Position = ValdeTec.ScrcpyNet.GameKeyboard.Position;
using Point = System.Windows.Point;

namespace ValdeTec.Views.Pages;

/// <summary>
/// HostDevicePage.xaml 的交互逻辑
/// </summary>
public partial class HostDevicePage : UiPage, INavigableView<HostDeviceViewModel>
{
    /// <summary>
    /// Static, so all pages share it; only the first Loaded handler that still finds it at zero
    /// writes titleGrid's height into it.
    /// </summary>
    public static double StaticTitleBarActualHeight = 0;
    /// <summary>
    /// Set on the first Close; later Close calls return at once, and ConpleD3d stops redrawing once
    /// it is true.
    /// </summary>
    public bool isClose = false;
    /// <summary>
    /// Callbacks the owner may set: CloseAction runs near the end of Close, ResetAction after
    /// SetHostWH or SetFull change the video size, RotateAction at the end of SetRotate. Each is
    /// called with ?., so leaving one null is allowed.
    /// </summary>
    public Action CloseAction;
    public Action ResetAction;
    public Action RotateAction;
    /// <summary>
    /// Render target for the decoder: CreateContent creates it and the decoder is pointed at it,
    /// HostFrame_Loaded updates its title height, and ClearContentControl sets it back to null.
    /// </summary>
    public D3DImageSourceSmallHWRGB? D3DImageSourceSmallHWRGB;
    /// <summary>
    /// Read back from the main window's dialog service right after RootDialog has been set on it in
    /// the constructor.
    /// </summary>
    public readonly IDialogControl _dialogControl;
    /// <summary>
    /// Only forwards to UIMasterControl; it reads no page state, so it can be called without a page
    /// instance.
    /// </summary>
    public static void SetStaticSamllWH()
    {
        UIMasterControl.Instance.setDecodeHostScreenSize();
    }
    /// <summary>
    /// Built by StartGame from the mapping file; null until the first StartGame, and
    /// HandleGameKeyDown/HandleGameKeyUp return false while it is null.
    /// </summary>
    private GameKeyboard GameKeyboard;
    /// <summary>
    /// Toggle key taken from the mapping; Key.None means there is no toggle, and every quick-key
    /// check tests for it.
    /// </summary>
    private Key QuickGameKey = Key.None;
    /// <summary>
    /// Last mapping file; CheckStart passes it back to StartGame so the toggle key restarts the
    /// same mapping.
    /// </summary>
    private string gamePath;
    public HostDeviceViewModel ViewModel { get; }
    /// <summary>
    /// Cancelled in Close, after the decoder's host image source has been released.
    /// </summary>
    public CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Localised label set by SetRecordMode; RecorStart appends mm:ss to it on every tick.
    /// </summary>
    private string RecordingText = "";
    /// <summary>
    /// Ticks once a second while recording; stopped and disposed by CancRelecord, SaveRecordButton,
    /// Close, or by RecorStart itself once IsRecording is false.
    /// </summary>
    private System.Timers.Timer timer;
    private DateTime recordStartTime;
    /// <summary>
    /// Static, so it shows the state of the last recording started or ended on any page.
    /// </summary>
    public static bool isRecordIng = false;
    /// <summary>
    /// True only between a left press and release that were sent to the device as touches; a press
    /// consumed by the mapping never sets it, and Image_MouseMove forwards moves only while it is
    /// set.
    /// </summary>
    private bool isMouseDown = false;
    /// <summary>
    /// Last pointer position in rotated 0..1 device coordinates, written by Move; HandleGameKeyUp
    /// uses it to choose where the mouse-move pointer is pressed again after a steering wheel or
    /// smallEyes key is released.
    /// </summary>
    private float lastMoveX = 0;
    private float lastMoveY = 0;

    /// <summary>
    /// Win32 ShowCursor adds or removes one from a display counter and returns the new value; the
    /// cursor is visible while that counter is zero or more, so StartGame and EndGame call it in
    /// loops until the sign changes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern int ShowCursor(int status);

    /// <summary>
    /// Moves the system cursor to screen coordinates given in pixels.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("User32")]
    public static extern void SetCursorPos(int x, int y);

    /// <summary>
    /// The order matters: InitializeComponent must run before named elements such as hostImg and
    /// viewbox are touched, RootDialog is set on the dialog service before _dialogControl is read
    /// back, and CreateContent runs before the decoder is given D3DImageSourceSmallHWRGB. When the
    /// static isSupportD3d11First is set, content is not created here.
    /// </summary>
    public HostDevicePage(HostDeviceViewModel _ViewModel)
    {
        ViewModel = _ViewModel;
        InitializeComponent();
        // Loaded fires after layout, so HostFrame_Loaded can read real ActualHeight values, which
        // are still zero during construction.
        this.Loaded += HostFrame_Loaded;
        UpdateLayUI();
        PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
        _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
        // Without D3D9 decoding the frame is shown at its own pixel size rather than stretched to
        // the image area.
        if (!FfmpegDecoding.isD3d9)
        {
            hostImg.Stretch = Stretch.None;
        }
        PublicVar.SetHostDevicePage(this);
        if (!D3DImageSourceSmallHWRGB.isSupportD3d11First)
        {
            CreateContent(false);
        }
        // Only an existing, not stopped decoder is attached; it receives this page's source and
        // LastHostRender is then called on it.
        if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
        {
            phoneControl.ffmpegDecoding.D3DImageSourceSmallHWRGB = D3DImageSourceSmallHWRGB;
            phoneControl.ffmpegDecoding.LastHostRender();
        }
        
        if (!FfmpegDecoding.isSupportHostRender)
        {
            hostImg.Stretch = Stretch.None;
        }

        // Both flags come from static view-model values, so a new page starts in whatever
        // full-screen and resolution mode was last stored there.
        ViewModel.CurrentIsFull = HostDeviceViewModel.GogleCurrentIsFull;
        ViewModel.IsOriResolution = HostDeviceViewModel.GogleIsOriResolution;
        // Full screen needs a second Loaded handler because SetFull reads titleGrid.ActualHeight,
        // which is only known after layout.
        if (ViewModel.CurrentIsFull)
        {
            this.Loaded += Window_Loaded;
        }
    }
    /// <summary>
    /// Switches to the device page's reduced button list and sizes the page for full screen.
    /// SetHostWH returns at once while CurrentIsFull is true, so SetFull does the sizing here.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel.CurrentIsFull)
        {
            ViewModel.HostButtonList = new ObservableCollection<HostButtonItem>(PublicVar.DevicePage.hostButtonItemsMin);
            SetHostWH();
            SetFull();
        }
    }
    /// <summary>
    /// True collapses the viewbox and false shows it again, but only when the image source exists
    /// and reports D3D11 support; otherwise visibility stays as it is.
    /// </summary>
    public void SetPass(bool _isPass)
    {
        if(_isPass)
        {
            if(D3DImageSourceSmallHWRGB != null && D3DImageSourceSmallHWRGB.IsSupportD3d11)
            {
                viewbox.Visibility = Visibility.Collapsed;
            }
        }
        else 
        {
            if (D3DImageSourceSmallHWRGB != null && D3DImageSourceSmallHWRGB.IsSupportD3d11)
            {
                viewbox.Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Builds a ContentControl of the video size, gets an image source of the same size from the
    /// factory, also passing the main window's textBox1, the title bar height and the name-title
    /// flag, and puts it in the viewbox. With isRe true the page is being rebuilt after
    /// ClearContentControl, so the running decoder is pointed at the new source and layout is
    /// forced; on the constructor path the constructor does that wiring itself.
    /// </summary>
    public void CreateContent(bool isRe = false)
    {
        var contentControl = new ContentControl();
        contentControl.Width = ViewModel.VideoWidth;
        contentControl.Height = ViewModel.VideoHeight;
        // When called from the constructor titleBar.ActualHeight is still zero; HostFrame_Loaded
        // writes the real height into titleHeight later.
        D3DImageSourceSmallHWRGB = D3DImageHostRGBSourceFactory.GetD3DImageSource(ViewModel.VideoWidth, ViewModel.VideoHeight, this, PublicVar.ThisWin.textBox1, titleBar.ActualHeight,ViewModel.IsShowNameTitle);
        contentControl.Content = this.D3DImageSourceSmallHWRGB;
        // If the source reports a creation error it is disposed, returned to the factory, and the
        // whole page is closed, which also detaches the decoder in Close.
        this.D3DImageSourceSmallHWRGB.ErrorCreate = () =>
        {
            D3DImageSourceSmallHWRGB.Dispose();
            D3DImageHostRGBSourceFactory.ReleaseD3DImageSource(D3DImageSourceSmallHWRGB);
            Close();    
        };
        if (isRe)
        {
            // ClearContentControl left the page's viewbox at zero size.
            viewbox.ClearValue(WidthProperty);
            viewbox.ClearValue(HeightProperty);
        }
        this.viewbox.Child = contentControl;
        if (isRe)
        {
            if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
            {
                phoneControl.ffmpegDecoding.D3DImageSourceSmallHWRGB = D3DImageSourceSmallHWRGB;
            }
            // InvalidateVisual and UpdateLayout make the viewbox measure and draw the new child at
            // once instead of on the next layout pass.
            viewbox.InvalidateVisual();
            viewbox.UpdateLayout();
        }
    }

    /// <summary>
    /// Redraws the last frame into the current target only while the page is open, the target
    /// supports D3D11 and the device's decoder is running; if any check fails it does nothing.
    /// </summary>
    public void ConpleD3d()
    {
        if (!isClose && D3DImageSourceSmallHWRGB != null && D3DImageSourceSmallHWRGB.IsSupportD3d11 && UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
        {
            phoneControl.ffmpegDecoding.LastHostRender();
        }
    }

    /// <summary>
    /// Starts a mapping from the file at path. Any previous GameKeyboard is uninitialised first, so
    /// two mappings never run at once. The new one supplies the toggle key and its label. The
    /// textbox of whichever window hosts the device is activated with IME turned off. When the
    /// mapping has a mouse-move node, the cursor is hidden and that node is pressed on the target
    /// devices.
    /// </summary>
    public void StartGame(string path)
    {
        gamePath = path;
        // IsUIGameing and IsUIStopGameing are kept apart from IsGameing: EndGame(true) clears
        // IsGameing but leaves IsUIGameing true, so the mapping UI stays up while the toggle key
        // waits to restart it.
        ViewModel.IsUIGameing = true;
        ViewModel.IsUIStopGameing = false;
        ViewModel.IsGameing = true;
        GameKeyboard?.UnInit();
        GameKeyboard = new GameKeyboard();
        GameKeyboard.Init(path);
        this.QuickGameKey = this.GameKeyboard.switchKey;
        quicyKeytb.Text = GameKeyboard.showkey;
        quicyKeytb.ToolTip = GameKeyboard.showkey;
        if (GameKeyboard.isMouseMoveMap)
        {
            // One call may not hide the cursor when the counter starts above zero, so it loops
            // until the counter is negative, decrementing twice per pass. Example: counter 2, the
            // condition call gives 1, the body gives 0, the next condition gives -1 and the loop
            // stops.
            while (ShowCursor(0) >= 0)
            {
                ShowCursor(0);//隐藏鼠标
            }
            // Target rule used throughout this page: with batch sync on, the selected devices,
            // plus this device when host_display_mode is "2" and it is not already selected; with
            // batch sync off, this device alone.
            List<string> tos = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
                {
                    tos = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
                }
            }
            else
            {
                tos = new List<string> { ViewModel.DeviceId };
            }
            // The last argument is false here, as on every key-down path in this file, and true
            // where EndGame releases the same node.
            UIMasterControl.Instance.gameBasisOperate(tos, GameKeyboard.CurrentMouseMoveMap, false);
            // Mode "0" uses the main window's textBox1. Any other mode looks up this device's
            // separate HostDeviceWindow, and nothing happens if none is registered.
            if(PublicVar.Setting.host_display_mode == "0")
            {
                InputMethod.SetIsInputMethodEnabled(PublicVar.ThisWin.textBox1, false);
                PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, PublicVar.ThisWin.textBox1);
            }
            else
            {
                HostDeviceWindow newWindow;
                if (PublicVar.HostDeviceWindowDic.TryGetValue(ViewModel.DeviceId, out newWindow) )
                {
                    InputMethod.SetIsInputMethodEnabled(newWindow.textBox1, false);
                    PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, newWindow.textBox1);
                    // Puts the cursor on the mouse-move anchor: pos is a 0..1 fraction of the
                    // video, shifted by the window position and, vertically, by the title bar.
                    // Example: Left 100, VideoWidth 450, pos.x 0.5 give x = 325; Top 50, title 32,
                    // VideoHeight 1000, pos.y 0.4 give y = 482.
                    int positionX = (int)(newWindow.Left + ViewModel.VideoWidth * (double)this.GameKeyboard.CurrentMouseMoveMap.pos.x);
                    int positionY = (int)(this.titleBar.ActualHeight + newWindow.Top + ViewModel.VideoHeight * (double)this.GameKeyboard.CurrentMouseMoveMap.pos.y);
                    SetCursorPos(positionX, positionY);
                    newWindow.UpdateCursorClip();
                }
            }
            
        }
        else
        {
            if (PublicVar.Setting.host_display_mode == "0")
            {
                InputMethod.SetIsInputMethodEnabled(PublicVar.ThisWin.textBox1, false);
                PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, PublicVar.ThisWin.textBox1);
            }
            else
            {
                HostDeviceWindow newWindow;
                if (PublicVar.HostDeviceWindowDic.TryGetValue(ViewModel.DeviceId, out newWindow))
                {
                    InputMethod.SetIsInputMethodEnabled(newWindow.textBox1, false);
                    PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, newWindow.textBox1);
                }
            }
        }
        // {file} in the localised text is replaced by the file name only, not the full path.
        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.mapkeyboard.actionsuccess").Replace("{file}", Path.GetFileName(gamePath)));
    }

    /// <summary>
    /// 映射结束
    /// </summary>
    /// <param name="isNoEndIsUIGameing">isNoEndIsUIGameing=false 表示由用户主动结束映射</param>
    public void EndGame(bool isNoEndIsUIGameing = false)
    {
        // Mirror of the hide loop in StartGame: the counter is raised until it is zero or more,
        // even when no mapping was running. Example: counter -3, the condition gives -2, the body
        // -1, the next condition 0 and the loop stops.
        while (ShowCursor(1) < 0)
        {
            ShowCursor(1);//显示鼠标
        }
        // Only an active mapping releases its mouse-move node and uninitialises the GameKeyboard.
        // The GameKeyboard reference itself is kept, which is why every mouse handler also checks
        // IsGameing before calling HandleGameKeyDown or HandleGameKeyUp.
        if (ViewModel.IsGameing)
        {
            if (GameKeyboard != null)
            {
                if (GameKeyboard.isMouseMoveMap)
                {
                    List<string> tos = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
                    if (PublicVar.ThisWin.ViewModel.IsBathSync)
                    {
                        if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
                        {
                            tos = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
                        }
                    }
                    else
                    {
                        tos = new List<string> { ViewModel.DeviceId };
                    }
                    UIMasterControl.Instance.gameBasisOperate(tos, GameKeyboard.CurrentMouseMoveMap, true);
                }
                GameKeyboard.UnInit();
            }

            ViewModel.IsGameing = false;
        }
        // IsUIGameing takes the argument: true after a toggle-key stop keeps the mapping UI so
        // CheckStart can restart it, false after a button stop.
        ViewModel.IsUIStopGameing = true;
        ViewModel.IsUIGameing = isNoEndIsUIGameing;

        // IME is turned back on and the host is activated again; in a separate window the cursor
        // clip is released first.
        if (PublicVar.Setting.host_display_mode == "0")
        {
            InputMethod.SetIsInputMethodEnabled(PublicVar.ThisWin.textBox1, true);
            PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, PublicVar.ThisWin.textBox1);
        }
        else
        {
            HostDeviceWindow newWindow;
            if (PublicVar.HostDeviceWindowDic.TryGetValue(ViewModel.DeviceId, out newWindow))
            {
                newWindow.ReleaseCursor();
                InputMethod.SetIsInputMethodEnabled(newWindow.textBox1, true);
                PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, 0, 0, newWindow.textBox1);
            }
        }

        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.mapkeyboard.actionstop").Replace("{file}", Path.GetFileName(gamePath)));
    }

    /// <summary>
    /// 检查是否是快捷开启映射:是返回true
    /// </summary>
    public bool CheckStart(Key key)
    {
        // A toggle key of Key.None never matches. On a match the last mapping file is started
        // again and the key counts as handled.
        if (key == QuickGameKey && QuickGameKey != Key.None)
        {
            StartGame(gamePath);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 检查是否是快捷关闭映射:是返回true
    /// </summary>
    public bool CheckEnd(Key key)
    {
        // Ends through EndGame(true), so IsUIGameing stays true and the same key can start the
        // mapping again.
        if (key == QuickGameKey && QuickGameKey != Key.None)
        {
            EndGame(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the mapping node for key and sends it to the devices from GetInputDeviceId. Returns
    /// true when the mapping consumed the key, and false when there is no GameKeyboard or no node,
    /// so callers can fall back to plain input. Click kinds ignore auto-repeat, multi-click and
    /// drag are expanded here into several events, and any type without its own case is sent once
    /// with IsRepeat copied from the key.
    /// </summary>
    public bool HandleGameKeyDown(Key key, bool _isRepeat)
    {
        if (this.GameKeyboard == null)
        {
            return false;
        }
        // While mapping runs, the toggle key always ends it; HandleGameKeyUp then swallows its
        // release.
        if (key == QuickGameKey && QuickGameKey != Key.None)
        {
            EndGame(true);
            return true;
        }
        KeyMapNode node = this.GameKeyboard.GetGameKeyboardEventFromKey(key);
        if (node != null)
        {
            List<string> conToId = PublicVar.ThisWin.GetInputDeviceId();
            switch (node.KeyMapNodeType)
            {
                // Single and double clicks drop auto-repeat; a first press falls through to the
                // generic send after the switch.
                case KeyMapNodeType.KMT_CLICK:
                    {
                        if (_isRepeat)
                        {
                            return true;
                        }
                        break;
                    }
                case KeyMapNodeType.KMT_CLICK_TWICE:
                    {
                        if (_isRepeat)
                        {
                            return true;
                        }
                        break;
                    }
                case KeyMapNodeType.KMT_CLICK_MULTI:
                    {
                        if (_isRepeat)
                        {
                            return true;
                        }
                        // Each stored click waits for its own delay and is then sent as
                        // KMT_CLICK_TWICE at its own position with the node's PointerId.
                        // Thread.Sleep blocks the calling thread, so the method returns only after
                        // the whole sequence. A null clickNodes list sends nothing but still
                        // consumes the key.
                        if (node.clickNodes != null)
                        {
                            foreach (ClickNode clickNode in node.clickNodes)
                            {
                                if (clickNode.delay > 0)
                                {
                                    Thread.Sleep(clickNode.delay);
                                }
                                UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode
                                {
                                    PointerId = node.PointerId,
                                    KeyMapNodeType = KeyMapNodeType.KMT_CLICK_TWICE,
                                    pos = new Position
                                    {
                                        x = clickNode.pos.x,
                                        y = clickNode.pos.y,
                                    }
                                }, false);
                            }
                        }
                        return true;
                    }
                case KeyMapNodeType.KMT_DRAG:
                    {
                        if (_isRepeat)
                        {
                            return true;
                        }
                        // Drag press: touch down at startPos, wait startDelay if it is set, then
                        // step toward endPos with Move events; the release at endPos comes from
                        // HandleGameKeyUp.
                        float startX = node.startPos.x;
                        float startY = node.startPos.y;
                        UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode
                        {
                            PointerId = node.PointerId,
                            KeyMapNodeType = KeyMapNodeType.KMT_CLICK,
                            pos = new Position
                            {
                                x = startX,
                                y = startY,
                            }
                        }, false);
                        if (node.startDelay > 0)
                        {
                            Thread.Sleep(node.startDelay);
                        }
                        float endX = node.endPos.x;
                        float endY = node.endPos.y;
                        double distanceX = endX - startX;
                        double distanceY = endY - startY;
                        // Each step covers a fixed share of the whole distance; dragSpeed replaces
                        // the default 0.1 only when it lies strictly between 0 and 1. Example: x
                        // from 0.2 to 0.6 at 0.1 gives steps of 0.04, so about ten Move events, 10
                        // ms apart, reach 0.6.
                        double speed = 0.1;
                        if (node.dragSpeed > 0 && node.dragSpeed < 1)
                        {
                            speed = node.dragSpeed;
                        }
                        double speedX = distanceX * speed;
                        double speedY = distanceY * speed;
                        Point currentPosition = new Point(startX, startY);
                        Point target = new Point(endX, endY);
                        // The loop stops once both axes are within 0.001 of the target; the
                        // counter below caps it at 20 Move events whatever the speed.
                        double thresholdDistance = 0.0010f; // 设置距离阈值
                        int num = 0;
                        while (true)
                        {
                            num++;
                            if (num > 20)
                            {
                                //跳出while循环
                                break;
                            }
                            double newPositionX = currentPosition.X + speedX;
                            double newPositionY = currentPosition.Y + speedY;
                            // When the next step would end closer to the target than one step on
                            // both axes, the target itself is used, so the last Move lands exactly
                            // on endPos.
                            if (Math.Abs(newPositionX - target.X) < Math.Abs(speedX) && Math.Abs(newPositionY - target.Y) < Math.Abs(speedY))
                            {
                                currentPosition = target;
                            }
                            else
                            {
                                currentPosition = new Point(newPositionX, newPositionY);
                            }
                            UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode
                            {
                                PointerId = node.PointerId,
                                KeyMapNodeType = KeyMapNodeType.Move,
                                pos = new Position
                                {
                                    x = (float)currentPosition.X,
                                    y = (float)currentPosition.Y,
                                }
                            }, false);
                            if (Math.Abs(currentPosition.X - target.X) <= thresholdDistance && Math.Abs(currentPosition.Y - target.Y) <= thresholdDistance)
                            {
                                break;
                            }
                            Thread.Sleep(10);
                        }
                        return true;
                    }
                // Steering wheel: the up and left offsets are negated before Update, and the event
                // position it returns is stored on the node. IsRepeat follows the key only when
                // updateResult.isUpdate is true; otherwise it is forced to true.
                case KeyMapNodeType.KMT_STEER_WHEEL:
                    {
                        var updateResult = this.GameKeyboard.Update(node.WHEELType, false, node.centerPos.x, node.centerPos.y, -node.upOffset, node.downOffset, -node.leftOffset, node.rightOffset);
                        node.xOffset = updateResult.eventPosX;
                        node.yOffset = updateResult.eventPosY;
                        if (updateResult.isUpdate)
                        {
                            node.IsRepeat = _isRepeat;
                            UIMasterControl.Instance.gameBasisOperate(conToId, node, false);
                            return true;
                        }
                        node.IsRepeat = true;
                        UIMasterControl.Instance.gameBasisOperate(conToId, node, false);
                        return true;
                    }
                // With a mouse-move mapping active, the node is sent followed by a MouseMove to
                // its own position and the key is consumed. Without one it falls through to the
                // generic send.
                case KeyMapNodeType.smallEyes:
                    {
                        if (_isRepeat)
                        {
                            return true;
                        }
                        if (this.GameKeyboard.CurrentMouseMoveMap != null)
                        {
                            UIMasterControl.Instance.gameBasisOperate(conToId, node, false);
                            UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode()
                            {
                                KeyMapNodeType = KeyMapNodeType.MouseMove,
                                xOffset = node.pos.x,
                                yOffset = node.pos.y,
                            }, false);
                            return true;
                        }
                        break;
                    }
            }
            // Generic path for the click kinds and for every node type without its own case above.
            node.IsRepeat = _isRepeat;
            UIMasterControl.Instance.gameBasisOperate(conToId, node, false);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Release side of HandleGameKeyDown; returns true when the mapping consumed the key. The
    /// toggle key is consumed without action because its press already ended the mapping. Every
    /// branch except the steering wheel's finishes with ChangeHandleKeyMapNodePointerId for the
    /// node.
    /// </summary>
    public bool HandleGameKeyUp(Key key)
    {
        if (GameKeyboard == null)
        {
            return false;
        }
        if (key == QuickGameKey && QuickGameKey != Key.None)
        {
            return true;
        }
        KeyMapNode node = GameKeyboard.GetGameKeyboardEventFromKey(key);
        if (node != null)
        {
            List<string> conToId = PublicVar.ThisWin.GetInputDeviceId();
            if (node.KeyMapNodeType == KeyMapNodeType.KMT_STEER_WHEEL)
            {
                var updateResult = this.GameKeyboard.Update(node.WHEELType, true, node.centerPos.x, node.centerPos.y, -node.upOffset, node.downOffset, -node.leftOffset, node.rightOffset);
                // When Update reports the wheel as released, the wheel node is released. With a
                // mouse-move mapping and a last mouse X at or past GameKeyboard.Right, the
                // mouse-move node is then released and pressed again at the last mouse position
                // under a new PointerId.
                if (updateResult.isUp)
                {
                    UIMasterControl.Instance.gameBasisOperate(conToId, node, true);
                    if (this.GameKeyboard.isMouseMoveMap)
                    {
                        bool isLeft = false;
                        if (lastMoveX < GameKeyboard.Right)
                        {
                            isLeft = true;
                        }
                        else
                        {
                            isLeft = false;
                        }
                        if (!isLeft)
                        {
                            UIMasterControl.Instance.gameBasisOperate(conToId, GameKeyboard.CurrentMouseMoveMap, true);
                            // The pointer id stays between 1000000 and 10000001: below 1000000 it
                            // jumps to 1000000, above 10000000 it wraps back to 1000000, otherwise
                            // it goes up by one. Examples: 5 becomes 1000000, 1000000 becomes
                            // 1000001, 10000001 becomes 1000000.
                            if (GameKeyboard.CurrentMouseMoveMap.PointerId < 1000000)
                            {
                                GameKeyboard.CurrentMouseMoveMap.PointerId = 1000000;
                            }
                            else if (GameKeyboard.CurrentMouseMoveMap.PointerId > 10000000)
                            {
                                GameKeyboard.CurrentMouseMoveMap.PointerId = 1000000;
                            }
                            else
                            {
                                GameKeyboard.CurrentMouseMoveMap.PointerId = GameKeyboard.CurrentMouseMoveMap.PointerId + 1;
                            }
                            UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode()
                            {
                                PointerId = GameKeyboard.CurrentMouseMoveMap.PointerId,
                                KeyMapNodeType = KeyMapNodeType.smallEyes,
                                pos = new Position()
                                {
                                    x = lastMoveX,
                                    y = lastMoveY,
                                }
                            }, false);
                        }
                    }


                    return true;
                }
                // The key was released but Update does not report the wheel as released, so the
                // new offsets are sent as a repeat instead of a release.
                node.xOffset = updateResult.eventPosX;
                node.yOffset = updateResult.eventPosY;
                node.IsRepeat = true;
                UIMasterControl.Instance.gameBasisOperate(conToId, node, false);
                return true;
            }
            else if (node.KeyMapNodeType == KeyMapNodeType.KMT_CLICK_MULTI)
            {
                // No release event is sent for a multi-click; only the node's pointer id is
                // changed.
                GameKeyboard.ChangeHandleKeyMapNodePointerId(node);
                return true;
            }
            else if (node.KeyMapNodeType == KeyMapNodeType.KMT_DRAG)
            {
                // Drag ends with a KMT_CLICK release at endPos, the counterpart of the press at
                // startPos in HandleGameKeyDown.
                UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode
                {
                    PointerId = node.PointerId,
                    KeyMapNodeType = KeyMapNodeType.KMT_CLICK,
                    pos = new Position
                    {
                        x = node.endPos.x,
                        y = node.endPos.y,
                    }
                }, true);
                GameKeyboard.ChangeHandleKeyMapNodePointerId(node);
                return true;
            }
            else
            {
                // Other kinds are released as they are. Releasing smallEyes with a mouse-move
                // mapping then either presses the mouse-move node again (last X left of
                // GameKeyboard.Right) or sends smallEyes at the last mouse position under the
                // mouse-move PointerId.
                UIMasterControl.Instance.gameBasisOperate(conToId, node, true);
                if (node.KeyMapNodeType == KeyMapNodeType.smallEyes && GameKeyboard.CurrentMouseMoveMap != null)
                {
                    bool isLeft = false;
                    if (lastMoveX < GameKeyboard.Right)
                    {
                        isLeft = true;
                    }
                    else
                    {
                        isLeft = false;
                    }
                    if (isLeft)
                    {
                        UIMasterControl.Instance.gameBasisOperate(conToId, GameKeyboard.CurrentMouseMoveMap, false);
                    }
                    else
                    {
                        UIMasterControl.Instance.gameBasisOperate(conToId, new KeyMapNode()
                        {
                            PointerId = GameKeyboard.CurrentMouseMoveMap.PointerId,
                            KeyMapNodeType = KeyMapNodeType.smallEyes,
                            pos = new Position()
                            {
                                x = lastMoveX,
                                y = lastMoveY,
                            }
                        }, false);
                    }
                }
                GameKeyboard.ChangeHandleKeyMapNodePointerId(node);
                return true;
            }
        }
        return false;
    }
    private void CancGame_Click(object sender, RoutedEventArgs e)
    {
        // The default argument false also clears IsUIGameing, unlike a toggle-key stop.
        EndGame();
    }
    /// <summary>
    /// Enters record mode: the label is loaded and a 4-pixel border marks the page. Recording
    /// itself starts only with BeginRecordButton_Click.
    /// </summary>
    public void SetRecordMode()
    {
        ViewModel.IsRecordMode = true;
        RecordingText = MultiLanguageForXAML.LanService.Get("record.Recording");
        this.gridBorder.BorderThickness = new Thickness(4);
    }
    private void BeginRecordButton_Click(object sender, RoutedEventArgs e)
    {
        // Flags and timer are set only when the recorder returns Success; otherwise its message is
        // shown and the page state stays unchanged.
        var r = UIMasterControl.Instance.beginRecordOperate();
        if (r.Code == UIResponseCode.Success)
        {
            isRecordIng = true;
            ViewModel.IsRecording = true;
            recordStartTime = DateTime.Now;
            ViewModel.RecordingText = RecordingText + " 00:00";
            // 每秒更新UI
            timer = new System.Timers.Timer();
            timer = new System.Timers.Timer(1000);
            // Elapsed of System.Timers.Timer is raised on a thread-pool thread when no
            // SynchronizingObject is set, and none is set here.
            timer.Elapsed += RecorStart;
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Start();
        }
        else
        {
            PublicVar.ShowMeg(r.Message);
        }
    }
    private void CancRelecord_Click(object sender, RoutedEventArgs e)
    {
        CancRelecord();
    }
    /// <summary>
    /// Abandons the recording: endRecordOperate is called with an empty name, the flags and border
    /// are cleared, and the timer is stopped and disposed. The ?. calls allow it to run when no
    /// timer was ever created.
    /// </summary>
    public void CancRelecord()
    {
        UIMasterControl.Instance.endRecordOperate("");
        isRecordIng = false;
        ViewModel.IsRecording = false;
        ViewModel.IsRecordMode = false;
        this.gridBorder.BorderThickness = new Thickness(0);
        timer?.Stop();
        timer?.Dispose();
    }
    private void SaveRecordButton_Click(object sender, RoutedEventArgs e)
    {
        SaveRecordButton();
    }
    /// <summary>
    /// The recording UI is stopped first, then a modal InputWindow asks for a name. Confirm stores
    /// the name and closes the dialog; Cancel ends the recording with an empty name. After
    /// ShowDialog returns, a non-empty name is passed to endRecordOperate and the result is
    /// reported; an empty name skips that step.
    /// </summary>
    public void SaveRecordButton()
    {
        isRecordIng = false;
        ViewModel.IsRecording = false;
        ViewModel.IsRecordMode = false;
        this.gridBorder.BorderThickness = new Thickness(0);
        timer?.Stop();
        timer?.Dispose();

        string filename = "";
        var newWindow = new InputWindow(MultiLanguageForXAML.LanService.Get("record.RecordingCompleted"), "", MultiLanguageForXAML.LanService.Get("record.SetName"), 20, 420, 187, "");
        newWindow.Owner = PublicVar.ThisWin;
        newWindow.ConfirmClicked += (string name) =>
        {
            filename = name;
            newWindow.Close();
        };
        newWindow.CancelClicked += () =>
        {
            UIMasterControl.Instance.endRecordOperate("");
        };
        newWindow.ShowDialog();
        if (!string.IsNullOrEmpty(filename))
        {
            UIResponse r = UIMasterControl.Instance.endRecordOperate(filename);
            if (r.Code != UIResponseCode.Success)
            {
                PublicVar.ShowMeg(r.Message);
            }
            else
            {
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("record.NewActionSuccess"));
                PublicVar.ThisWin.RecordOperateFalsh();
            }
        }
    }
    /// <summary>
    /// Once IsRecording is false the handler stops and disposes the timer itself. Minutes come from
    /// TotalMinutes, so they do not wrap at an hour: 75 s shows 01:15 and 3725 s shows 62:05.
    /// </summary>
    private void RecorStart(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (!ViewModel.IsRecording)
        {
            timer?.Stop();
            timer?.Dispose();
            return;
        }
        TimeSpan elapsedTime = DateTime.Now - recordStartTime;
        int minutes = (int)elapsedTime.TotalMinutes;
        int seconds = elapsedTime.Seconds;
        ViewModel.RecordingText = $"{RecordingText} {minutes:D2}:{seconds:D2}";
    }
    /// <summary>
    /// Runs after layout has given the title elements real heights. The static height is kept from
    /// the first page that loads, and the image source receives this page's title bar height, which
    /// was still zero when CreateContent ran in the constructor.
    /// </summary>
    private void HostFrame_Loaded(object sender, RoutedEventArgs e)
    {
        if (StaticTitleBarActualHeight == 0)
        {
            StaticTitleBarActualHeight = titleGrid.ActualHeight;
        }
        if(D3DImageSourceSmallHWRGB!=null)
        {
            D3DImageSourceSmallHWRGB.titleHeight = titleBar.ActualHeight;
        }
    }
    /// <summary>
    /// Maps the rotation index to degrees: 1 gives 90, 2 gives 180, 3 gives 270, any other value 0.
    /// Angle is written only when it differs from the current value.
    /// </summary>
    public void SetAngleInDegrees(int angle)
    {
        switch (angle)
        {
            case 1:
                if (ViewModel.Angle != 90)
                {
                    ViewModel.Angle = 90;
                }
                break;
            case 2:
                if (ViewModel.Angle != 180)
                {
                    ViewModel.Angle = 180;
                }
                break;
            case 3:
                if (ViewModel.Angle != 270)
                {
                    ViewModel.Angle = 270;
                }
                break;
            default:
                if (ViewModel.Angle != 0)
                {
                    ViewModel.Angle = 0;
                }
                break;
        }
    }
    /// <summary>
    /// Windowed sizing: UIMasterControl computes the host width and height from the current size,
    /// then the owner and the decoder are refreshed. Does nothing in full screen.
    /// </summary>
    public void SetHostWH()
    {
        if (ViewModel.CurrentIsFull)
        {
            return;
        }
        // Both old values are read first because the width and height calls each need the original
        // pair; writing VideoWidth before the height call would feed the new width into it.
        int width = ViewModel.VideoWidth;
        int height = ViewModel.VideoHeight;
        ViewModel.VideoWidth = UIMasterControl.Instance.getDeviceHostWidth(width, height);
        ViewModel.VideoHeight = UIMasterControl.Instance.getDeviceHostHeight(width, height);
        ResetAction?.Invoke();
        // Only a D3D11 decoder is given the new size; any running decoder then redraws its last
        // frame.
        if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
        {
            if (phoneControl.ffmpegDecoding.IsSupportD3d11)
            {
                phoneControl.ffmpegDecoding.HandleSizeChanged(ViewModel.VideoWidth, ViewModel.VideoHeight, true);
            }
            phoneControl.ffmpegDecoding.LastHostRender();
        }
    }
    /// <summary>
    /// Picks an even neighbour: the ceiling when it is even, otherwise the floor. Examples: 5.3
    /// gives 6, 6.7 gives 6 because the ceiling 7 is odd, 8.0 gives 8.
    /// </summary>
    public static int ToEven(double num)
    {
        int lower = (int)Math.Floor(num);
        int upper = (int)Math.Ceiling(num);
        return upper % 2 == 0 ? upper : lower;
    }
    /// <summary>
    /// Full-screen sizing reads the device's native size and chooses original resolution or a fit
    /// to the work area. The result is oriented by CurrentHostRotate, then the owner is notified
    /// and the decoder resized. Outside full screen the method only clears isRGB on the decoder.
    /// </summary>
    public void SetFull()
    {
        if (ViewModel.CurrentIsFull)
        {
            int oriWidth = 0;
            int oriHeight = 0;
            // WMSize holds a "WxH" string per device. A missing entry, a wrong split or a failed
            // parse leaves zeros, and then the view model's stored size is used. If both sources
            // give zero, the method returns without changing anything.
            if (UIMasterControl.WMSize.TryGetValue(ViewModel.DeviceId, out var wmsize))
            {
                var lindex = wmsize.Split("x");
                if (lindex != null && lindex.Length == 2)
                {
                    int.TryParse(lindex[0], out oriWidth);
                    int.TryParse(lindex[1], out oriHeight);
                }
            }
            if(oriWidth == 0 || oriHeight == 0)
            {
                oriWidth = ViewModel.oriWidth;
                oriHeight = ViewModel.ortHeight;
            }
            if (oriWidth == 0 || oriHeight == 0)
            {
                return;
            }
            // Rotation 0 or 2 is portrait, so width is the shorter side; 1 or 3 is landscape, so
            // width is the longer side.
            if (UIWindow.CurrentHostRotate == 0 || UIWindow.CurrentHostRotate == 2)
            {
                if (ViewModel.IsOriResolution)
                {
                    // Original resolution divides the native pixels by the DPI adapters. Example:
                    // 1080x2400 with an adapter of 1.5 on both axes gives 720 x 1600.
                    ViewModel.VideoWidth = (int)Math.Round(Math.Min(oriWidth, oriHeight) / DpiHelper.xAdapter);
                    ViewModel.VideoHeight = (int)Math.Round(Math.Max(oriWidth, oriHeight) / DpiHelper.yAdapter);

                }
                else
                {
                    // Portrait fit: the 44-pixel bar, when shown, and the title height are taken
                    // off the work area, and the smaller ratio keeps the aspect. Example: area
                    // 1920x1040, title 40, bar shown gives 1876 x 1000; ratios 1876/1080 ≈ 1.74
                    // and 1000/2400 ≈ 0.417 give about 450 x 1000.
                    int buttomViewHeight = ViewModel.IsShowButtonTask ? 44 : 0;
                    int workareaWidth = (int)(ValdeTec.WorkArea.Width - buttomViewHeight);
                    int workareaHeight = (int)(ValdeTec.WorkArea.Height - titleGrid.ActualHeight);
                    //计算宽度和高度与宽高比的比值
                    float widthRatio = (float)workareaWidth / Math.Min(oriWidth, oriHeight);
                    float heightRatio = (float)workareaHeight / Math.Max(oriWidth, oriHeight);
                    //计算需要调整的大小
                    float newAspectRatio = Math.Min(widthRatio, heightRatio);
                    int newWidth = (int)(oriWidth * newAspectRatio);
                    int newHeight = (int)(oriHeight * newAspectRatio);
                    int picvWidth = Math.Min(newWidth, newHeight);
                    int picvHeight = Math.Max(newWidth, newHeight);
                    ViewModel.VideoWidth = picvWidth;
                    ViewModel.VideoHeight = picvHeight;
                }
            }
            else
            {
                if (ViewModel.IsOriResolution)
                {
                    ViewModel.VideoWidth = (int)Math.Round(Math.Max(oriWidth, oriHeight) / DpiHelper.xAdapter);
                    ViewModel.VideoHeight = (int)Math.Round(Math.Min(oriWidth, oriHeight) / DpiHelper.yAdapter);
                }
                else
                {
                    // Landscape fit compares long side with long side and short with short.
                    // Example: area 1920x1080, title 40, bar 44 gives 1920 x 996; ratios 1920/2400
                    // = 0.8 and 996/1080 ≈ 0.92, so 0.8 gives 864 x 1920, stored as 1920 x 864.
                    int buttomViewHeight = ViewModel.IsShowButtonTask ? 44 : 0;
                    int workareaWidth = (int)(ValdeTec.WorkArea.Width);
                    int workareaHeight = (int)(ValdeTec.WorkArea.Height - titleGrid.ActualHeight - buttomViewHeight);
                    //计算宽度和高度与宽高比的比值
                    float widthRatio = (float)Math.Max(workareaWidth, workareaHeight) / Math.Max(oriWidth, oriHeight);
                    float heightRatio = (float)Math.Min(workareaWidth, workareaHeight) / Math.Min(oriWidth, oriHeight);
                    //计算需要调整的大小
                    float newAspectRatio = Math.Min(widthRatio, heightRatio);
                    int newWidth = (int)(oriWidth * newAspectRatio);
                    int newHeight = (int)(oriHeight * newAspectRatio);
                    int picvWidth = Math.Max(newWidth, newHeight);
                    int picvHeight = Math.Min(newWidth, newHeight);
                    ViewModel.VideoWidth = picvWidth;
                    ViewModel.VideoHeight = picvHeight;
                }
            }
            ResetAction?.Invoke();
            if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
            {
                // isRGB is turned on for full screen here; it is turned off again when leaving
                // full screen and in Close.
                phoneControl.ffmpegDecoding.isRGB = true;
                if (phoneControl.ffmpegDecoding.IsSupportD3d11)
                {
                    phoneControl.ffmpegDecoding.HandleSizeChanged(ViewModel.VideoWidth, ViewModel.VideoHeight, true);
                }
                phoneControl.ffmpegDecoding.LastHostRender();
            }
        }
        else
        {
            if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
            {
                phoneControl.ffmpegDecoding.isRGB = false;
            }
        }
    }
    /// <summary>
    /// Applies CurrentHostRotate. Full screen recomputes the size through SetFull. Windowed mode
    /// swaps width and height so width is the shorter side at rotation 0 or 2 and the longer at 1
    /// or 3; 1600x720 at rotation 0 becomes 720x1600. Layout, decoder size and last frame follow,
    /// and RotateAction runs last.
    /// </summary>
    public void SetRotate()
    {
        if (ViewModel.CurrentIsFull)
        {
            SetFull();
        }
        else
        {
            if (UIWindow.CurrentHostRotate == 0 || UIWindow.CurrentHostRotate == 2)
            {
                int picvWidth = Math.Min(ViewModel.VideoWidth, ViewModel.VideoHeight);
                int picvHeight = Math.Max(ViewModel.VideoWidth, ViewModel.VideoHeight);
                ViewModel.VideoWidth = picvWidth;
                ViewModel.VideoHeight = picvHeight;
            }
            else
            {
                int picvWidth = Math.Max(ViewModel.VideoWidth, ViewModel.VideoHeight);
                int picvHeight = Math.Min(ViewModel.VideoWidth, ViewModel.VideoHeight);
                ViewModel.VideoWidth = picvWidth;
                ViewModel.VideoHeight = picvHeight;
            }
        }
        UpdateLayUI();
        if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
        {
            if (phoneControl.ffmpegDecoding.IsSupportD3d11)
            {
                phoneControl.ffmpegDecoding.HandleSizeChanged(ViewModel.VideoWidth, ViewModel.VideoHeight, true);
            }
            phoneControl.ffmpegDecoding.LastHostRender();
        }
        RotateAction?.Invoke();
    }

    /// <summary>
    /// The original-resolution toggle matters only in full screen, where SetFull recomputes the
    /// size; SetHostWH returns at once there.
    /// </summary>
    private void oriresolution_Checked(object sender, RoutedEventArgs e)
    {
        if (ViewModel.CurrentIsFull)
        {
            SetHostWH();
            SetFull();
        }
    }

    private void oriresolution_UnChecked(object sender, RoutedEventArgs e)
    {
        if (ViewModel.CurrentIsFull)
        {
            SetHostWH();
            SetFull();
        }
    }

    /// <summary>
    /// Sets the view-model grid cell and stack orientation: portrait uses column 1, row 0 and a
    /// vertical stack; landscape uses column 0, row 1 and a horizontal stack.
    /// </summary>
    private void UpdateLayUI()
    {
        if (UIWindow.CurrentHostRotate == 0 || UIWindow.CurrentHostRotate == 2)
        {
            ViewModel.GridColumn = 1;
            ViewModel.GridRow = 0;
            ViewModel.StackPanelOrientation = Orientation.Vertical;
        }
        else
        {
            ViewModel.GridColumn = 0;
            ViewModel.GridRow = 1;
            ViewModel.StackPanelOrientation = Orientation.Horizontal;
        }
    }

    /// <summary>
    /// Follows the device orientation except in host_display_mode "2": horizontal sets
    /// CurrentHostRotate to 1, otherwise to 0, and SetRotate applies it. CurrentHostRotate is
    /// static on UIWindow, so every page reads the same value.
    /// </summary>
    public void AutoRotate(bool isHor)
    {
        if (PublicVar.Setting.host_display_mode != "2")
        {
            if (isHor)
            {
                UIWindow.CurrentHostRotate = 1;
            }
            else
            {
                UIWindow.CurrentHostRotate = 0;
            }
            SetRotate();
        }
    }

    /// <summary>
    /// Enables or disables the Screenshot button when the current list has one; otherwise nothing
    /// happens.
    /// </summary>
    public void SetScreenshot(bool isCan)
    {
        var item = ViewModel.HostButtonList.FirstOrDefault(x => x.HostBasisOperate == HostBasisOperateType.Screenshot);
        if (item != null)
        {
            item.IsEnable = isCan;
        }
    }

    #region 触摸事件
    /// <summary>
    /// Left button: the position relative to the grid becomes the touch, the same point relative to
    /// the main window goes to ActiveControHost, and the mouse is captured so the release still
    /// arrives if the pointer leaves the image. Right and middle pass zeros because their press
    /// handlers do not use coordinates.
    /// </summary>
    private void GridImg_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        switch (e.ChangedButton)
        {
            case MouseButton.Left:
                {
                    var point = e.GetPosition(sender as Grid);
                    Point originalPoint = this.TranslatePoint(new Point(0, 0), PublicVar.ThisWin);
                    double relativeX = originalPoint.X + point.X;
                    double relativeY = originalPoint.Y + point.Y;
                    (e.OriginalSource as UIElement)?.CaptureMouse();
                    LeftButtonDown(point.X, point.Y, relativeX, relativeY, PublicVar.ThisWin.textBox1);
                    break;
                }
            case MouseButton.Right:
                {
                    RightButtonDown(0, 0);
                    break;
                }
            case MouseButton.Middle:
                {
                    MButtonDown(0, 0);
                    break;
                }
        }
    }
    private void GridImg_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        switch (e.ChangedButton)
        {
            case MouseButton.Left:
                {
                    var point = e.GetPosition(sender as Grid);
                    // 检查坐标是否在边界内，并进行调整
                    if (point.X < 0) point.X = 0;
                    // Clamping keeps the release on the image edge: a release at X = -15 is sent
                    // as X = 0, so the device gets an Up inside 0..1 that matches the earlier
                    // press.
                    if (point.X > gridImg.ActualWidth) point.X = gridImg.ActualWidth;
                    if (point.Y < 0) point.Y = 0;
                    if (point.Y > gridImg.ActualHeight) point.Y = gridImg.ActualHeight;
                    LeftButtonUp(point.X, point.Y);
                    (e.OriginalSource as UIElement)?.ReleaseMouseCapture();
                    break;
                }
            case MouseButton.Right:
                {
                    RightButtonUp(0, 0);
                    break;
                }
            case MouseButton.Middle:
                {
                    MButtonUp(0, 0);
                    break;
                }
        }
    }
    /// <summary>
    /// Same as the left branch of GridImg_PreviewMouseDown, for the image's own left-button event.
    /// </summary>
    private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var point = e.GetPosition(sender as Grid);
        Point originalPoint = this.TranslatePoint(new Point(0, 0), PublicVar.ThisWin);
        double relativeX = originalPoint.X + point.X;
        double relativeY = originalPoint.Y + point.Y;
        (e.OriginalSource as UIElement)?.CaptureMouse();
        LeftButtonDown(point.X, point.Y, relativeX, relativeY, PublicVar.ThisWin.textBox1);
    }
    /// <summary>
    /// Checks run in order. While mapping is stopped, a left button that is the toggle key restarts
    /// it. While mapping runs, a mapped left button is consumed, and with a mouse-move mapping an
    /// unmapped one is swallowed too. Only otherwise is it a touch press: isMouseDown is set and
    /// the point is scaled to 0..1, rotated and sent as DOWN.
    /// </summary>
    public void LeftButtonDown(double currentX, double currentY, double relativeX, double relativeY, TextBox box)
    {
        if (ViewModel.IsUIStopGameing && CheckStart(Key.F13))
        {
            return;
        }
        if (ViewModel.IsGameing)
        {
            PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, relativeX, relativeY, box);
            if (HandleGameKeyDown(Key.F13, false))
            {
                return;
            }
            if (GameKeyboard.isMouseMoveMap)
            {
                return;
            }
        }
        isMouseDown = true;
        PublicVar.ThisWin.ActiveControHost(ViewModel.DeviceId, relativeX, relativeY, box);
        // Dividing by the grid size makes the point independent of window size: 225 of 450 pixels
        // gives 0.5.
        double X = currentX / gridImg.ActualWidth;
        double Y = currentY / gridImg.ActualHeight;
        int HandleCurrentHostRotate = 0;
        int CurrentHostRotate = UIWindow.CurrentHostRotate;
        // For a horizontal device the index is remapped: rotation 0 gives 1, 1 gives 4 (no case,
        // point unchanged), 2 gives 3, 3 gives 2. A vertical device uses the rotation as it is.
        if (UIMasterControl.Instance.getDeviceIsHor(ViewModel.DeviceId))
        {
            HandleCurrentHostRotate = 4 - CurrentHostRotate > 3 ? 1 : 4 - CurrentHostRotate + 1;
        }
        else
        {
            HandleCurrentHostRotate = CurrentHostRotate;
        }
        switch (HandleCurrentHostRotate)
        {
            // Case 1 maps (X, Y) to (Y, 1 - X): (0.25, 0.1) becomes (0.1, 0.75). Case 2 mirrors
            // both axes and case 3 maps to (1 - Y, X).
            case 1:
                {
                    // 计算旋转90度后的坐标
                    var newX = 1 - X;
                    X = Y;
                    Y = newX;
                    break;
                }
            case 2:
                {
                    // 计算旋转180度后的坐标
                    X = 1 - X;
                    Y = 1 - Y;
                    break;
                }
            case 3:
                {
                    // 计算旋转270度后的坐标
                    var newX = X;
                    X = 1 - Y;
                    Y = newX;
                    break;
                }
        }
        // Same target rule as in StartGame.
        var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            conToId = new List<string> { ViewModel.DeviceId };
        }
        UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.DOWN, (float)X, (float)Y, 0, 0);
    }
    private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var point = e.GetPosition(sender as Grid);
        // 检查坐标是否在边界内，并进行调整
        if (point.X < 0) point.X = 0;
        if (point.X > gridImg.ActualWidth) point.X = gridImg.ActualWidth;
        if (point.Y < 0) point.Y = 0;
        if (point.Y > gridImg.ActualHeight) point.Y = gridImg.ActualHeight;
        // Clamped as in GridImg_PreviewMouseUp; the capture taken on press is released after the
        // Up is handled.
        LeftButtonUp(point.X, point.Y);
        (e.OriginalSource as UIElement)?.ReleaseMouseCapture();
    }
    /// <summary>
    /// Mirrors LeftButtonDown: a mapped release is consumed, a mouse-move mapping swallows it,
    /// otherwise isMouseDown is cleared and an Up is sent. The scaling, rotation and target code
    /// match the press, so both land on the same device coordinates.
    /// </summary>
    public void LeftButtonUp(double currentX, double currentY)
    {
        if (ViewModel.IsGameing && HandleGameKeyUp(Key.F13))
        {
            return;
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
        isMouseDown = false;
        double X = currentX / gridImg.ActualWidth;
        double Y = currentY / gridImg.ActualHeight;
        int HandleCurrentHostRotate = 0;
        int CurrentHostRotate = UIWindow.CurrentHostRotate;
        if (UIMasterControl.Instance.getDeviceIsHor(ViewModel.DeviceId))
        {
            HandleCurrentHostRotate = 4 - CurrentHostRotate > 3 ? 1 : 4 - CurrentHostRotate + 1;
        }
        else
        {
            HandleCurrentHostRotate = CurrentHostRotate;
        }
        switch (HandleCurrentHostRotate)
        {
            case 1:
                {
                    // 计算旋转90度后的坐标
                    var newX = 1 - X;
                    X = Y;
                    Y = newX;
                    break;
                }
            case 2:
                {
                    // 计算旋转180度后的坐标
                    X = 1 - X;
                    Y = 1 - Y;
                    break;
                }
            case 3:
                {
                    // 计算旋转270度后的坐标
                    var newX = X;
                    X = 1 - Y;
                    Y = newX;
                    break;
                }
        }
        var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            conToId = new List<string> { ViewModel.DeviceId };
        }
        UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.Up, (float)X, (float)Y, 0, 0);
    }
    private void Image_MouseMove(object sender, MouseEventArgs e)
    {
        // Moves are forwarded only during a touch press. A point outside the grid is dropped
        // instead of clamped, so every sent position stays inside the image.
        if (isMouseDown)
        {
            var point = e.GetPosition(sender as Grid);
            // 检查坐标是否在边界内
            if (point.X < 0) return;
            if (point.X > gridImg.ActualWidth) return;
            if (point.Y < 0) return;
            if (point.Y > gridImg.ActualHeight) return;
            Move(point.X, point.Y);
        }
    }
    /// <summary>
    /// Two modes. With a mouse-move mapping, every call sends a MouseMove to the mapping's input
    /// devices, whether or not a button is down. Otherwise a Move touch goes to the target list
    /// only while isMouseDown. Both store the rotated point in lastMoveX/lastMoveY for
    /// HandleGameKeyUp.
    /// </summary>
    public void Move(double currentX, double currentY)
    {
        if (ViewModel.IsGameing && GameKeyboard != null && GameKeyboard.isMouseMoveMap)
        {
            double X = currentX / gridImg.ActualWidth;
            double Y = currentY / gridImg.ActualHeight;
            int HandleCurrentHostRotate = 0;
            int CurrentHostRotate = UIWindow.CurrentHostRotate;
            if (UIMasterControl.Instance.getDeviceIsHor(ViewModel.DeviceId))
            {
                HandleCurrentHostRotate = 4 - CurrentHostRotate > 3 ? 1 : 4 - CurrentHostRotate + 1;
            }
            else
            {
                HandleCurrentHostRotate = CurrentHostRotate;
            }
            switch (HandleCurrentHostRotate)
            {
                case 1:
                    {
                        // 计算旋转90度后的坐标
                        var newX = 1 - X;
                        X = Y;
                        Y = newX;
                        break;
                    }
                case 2:
                    {
                        // 计算旋转180度后的坐标
                        X = 1 - X;
                        Y = 1 - Y;
                        break;
                    }
                case 3:
                    {
                        // 计算旋转270度后的坐标
                        var newX = X;
                        X = 1 - Y;
                        Y = newX;
                        break;
                    }
            }
            lastMoveX = (float)X;
            lastMoveY = (float)Y;
            UIMasterControl.Instance.gameBasisOperate(PublicVar.ThisWin.GetInputDeviceId(), new KeyMapNode()
            {
                KeyMapNodeType = KeyMapNodeType.MouseMove,
                xOffset = lastMoveX,
                yOffset = lastMoveY,
            }, false);
            return;
        }
        else if (isMouseDown)
        {
            double X = currentX / gridImg.ActualWidth;
            double Y = currentY / gridImg.ActualHeight;
            int HandleCurrentHostRotate = 0;
            int CurrentHostRotate = UIWindow.CurrentHostRotate;
            if (UIMasterControl.Instance.getDeviceIsHor(ViewModel.DeviceId))
            {
                HandleCurrentHostRotate = 4 - CurrentHostRotate > 3 ? 1 : 4 - CurrentHostRotate + 1;
            }
            else
            {
                HandleCurrentHostRotate = CurrentHostRotate;
            }
            switch (HandleCurrentHostRotate)
            {
                case 1:
                    {
                        // 计算旋转90度后的坐标
                        var newX = 1 - X;
                        X = Y;
                        Y = newX;
                        break;
                    }
                case 2:
                    {
                        // 计算旋转180度后的坐标
                        X = 1 - X;
                        Y = 1 - Y;
                        break;
                    }
                case 3:
                    {
                        // 计算旋转270度后的坐标
                        var newX = X;
                        X = 1 - Y;
                        Y = newX;
                        break;
                    }
            }
            lastMoveX = (float)X;
            lastMoveY = (float)Y;
            var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if(PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
                {
                    conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList(); ;
                }
            }
            else
            {
                conToId = new List<string> { ViewModel.DeviceId };
            }
            UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.Move, lastMoveX, lastMoveY, 0, 0);
        }
    }
    private void Image_MouseLeave(object sender, MouseEventArgs e)
    {
        Leave();
    }
    public void Leave()
    {
    }
    private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        var delta = e.Delta;
        var point = e.GetPosition(sender as Grid);
        Wheel(delta, point.X, point.Y);
    }
    /// <summary>
    /// Sends a wheel or pinch at the rotated point. A positive delta means up or zoom in; zero or
    /// negative means down or zoom out. Either Ctrl key turns scrolling into zooming. Example:
    /// delta 120 with Ctrl held sends ZoomIn.
    /// </summary>
    public void Wheel(int delta, double currentX, double currentY)
    {
        double X = currentX / gridImg.ActualWidth;
        double Y = currentY / gridImg.ActualHeight;
        int HandleCurrentHostRotate = 0;
        int CurrentHostRotate = UIWindow.CurrentHostRotate;
        if (UIMasterControl.Instance.getDeviceIsHor(ViewModel.DeviceId))
        {
            HandleCurrentHostRotate = 4 - CurrentHostRotate > 3 ? 1 : 4 - CurrentHostRotate + 1;
        }
        else
        {
            HandleCurrentHostRotate = CurrentHostRotate;
        }
        switch (HandleCurrentHostRotate)
        {
            case 1:
                {
                    // 计算旋转90度后的坐标
                    var newX = 1 - X;
                    X = Y;
                    Y = newX;
                    break;
                }
            case 2:
                {
                    // 计算旋转180度后的坐标
                    X = 1 - X;
                    Y = 1 - Y;
                    break;
                }
            case 3:
                {
                    // 计算旋转270度后的坐标
                    var newX = X;
                    X = 1 - Y;
                    Y = newX;
                    break;
                }
        }
        var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            conToId = new List<string> { ViewModel.DeviceId };
        }
        bool isZoom = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        if (delta > 0)
        {
            if (isZoom)
            {
                UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.ZoomIn, (float)X, (float)Y, 0, 0);
            }
            else
            {
                UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.WheelUp, (float)X, (float)Y, 0, 0);
            }
        }
        else
        {
            if (isZoom)
            {
                UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.ZoomOut, (float)X, (float)Y, 0, 0);
            }
            else
            {
                UIMasterControl.Instance.bathPointerEvent2(conToId, PointerEventType.WheelDown, (float)X, (float)Y, 0, 0);
            }
        }
    }
    private void Image_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        RightButtonUp(0, 0);
    }
    /// <summary>
    /// A right release not consumed by the mapping sends Back to the target devices; the press side
    /// only feeds the mapping.
    /// </summary>
    public void RightButtonUp(double x, double y)
    {
        if (ViewModel.IsGameing && HandleGameKeyUp(Key.F14))
        {
            return;
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
        var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            conToId = new List<string> { ViewModel.DeviceId };
        }
        UIMasterControl.Instance.bathBasisOperate(conToId, BasisOperateType.Back, false);
    }
    /// <summary>
    /// The right press only feeds the mapping as F14 and sends nothing to the device itself.
    /// </summary>
    public void RightButtonDown(double x, double y)
    {
        if (ViewModel.IsUIStopGameing && CheckStart(Key.F14))
        {
            return;
        }
        if (ViewModel.IsGameing && HandleGameKeyDown(Key.F14, false))
        {
            return;
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
    }
    /// <summary>
    /// The middle press feeds the mapping as F15; Home is sent on release in MButtonUp.
    /// </summary>
    public void MButtonDown(double x, double y)
    {
        if (ViewModel.IsUIStopGameing && CheckStart(Key.F15))
        {
            return;
        }
        if (ViewModel.IsGameing && HandleGameKeyDown(Key.F15, false))
        {
            return;
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
    }
    public void MButtonUp(double x, double y)
    {
        if (ViewModel.IsGameing && HandleGameKeyUp(Key.F15))
        {
            return;
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
        var conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                conToId = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            conToId = new List<string> { ViewModel.DeviceId };
        }
        UIMasterControl.Instance.bathBasisOperate(conToId, BasisOperateType.Home, false);
    }
    /// <summary>
    /// XButton 1 is F16 and 2 is F17. In the restart check any value other than 1 counts as F17,
    /// while the mapping lookup ignores values other than 1 and 2.
    /// </summary>
    public void XButtonDown(double x, double y, int XButton)
    {
        if (ViewModel.IsUIStopGameing && CheckStart(XButton == 1 ? Key.F16 : Key.F17))
        {
            return;
        }
        if (ViewModel.IsGameing)
        {
            bool handled = false;
            if (XButton == 1)
            {
                handled = HandleGameKeyDown(Key.F16, false);
            }
            else if (XButton == 2)
            {
                handled = HandleGameKeyDown(Key.F17, false);
            }
            if (handled)
            {
                return;
            }
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
    }
    public void XButtonUp(double x, double y, int XButton)
    {
        // Release side of the extra buttons: only the mapping is served, and nothing goes to the
        // device when the button is unmapped.
        if (ViewModel.IsGameing)
        {
            bool handled = false;
            if (XButton == 1)
            {
                handled = HandleGameKeyUp(Key.F16);
            }
            else if (XButton == 2)
            {
                handled = HandleGameKeyUp(Key.F17);
            }
            if (handled)
            {
                return;
            }
        }
        if (ViewModel.IsGameing && GameKeyboard.isMouseMoveMap)
        {
            return;
        }
    }
    #endregion

    #region 文件拖动事件
    private void Image_DragEnter(object sender, DragEventArgs e)
    {
        // Only file drops are accepted, as Copy; setting Handled stops the event from routing
        // further.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
    }
    private void Image_DragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
    }
    private void Image_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (filePaths != null && filePaths.Count() > 0)
            {
                // While a file window is open and visible the drop is ignored; that window is
                // restored from minimised and activated instead.
                if (PublicVar.FileWindow != null && PublicVar.FileWindow.IsVisible)
                {
                    if (PublicVar.FileWindow.WindowState == WindowState.Minimized)
                    {
                        PublicVar.FileWindow.WindowState = WindowState.Normal;
                    }
                    PublicVar.FileWindow.Activate();
                    return;
                }
                List<FileInfo> files = new List<FileInfo>();
                // flag stays true only when every path ends in exactly ".apk"; the comparison is
                // case-sensitive, so ".APK" clears it.
                bool flag = true;
                foreach (var item in filePaths)
                {
                    files.Add(new FileInfo { FileName = item });
                    try
                    {
                        if (!Path.GetExtension(item).Equals(".apk"))
                        {
                            flag = false;
                        }
                    }
                    catch (Exception)
                    {
                        // A path that GetExtension rejects also clears flag.
                        flag = false;
                    }
                }
                if (files.Count > 0)
                {
                    // With no selected device a warning is shown and no file window opens.
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                    {
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("upload.transfer.warning.noDevice"));
                        return;
                    }
                    Window newWindow = new FileWindow(new FileWindowViewModel(files, flag));
                    newWindow.Owner = PublicVar.ThisWin;
                    newWindow.Show();
                }
            }
        }
    }
    #endregion

    #region 关闭与退出
    /// <summary>
    /// Detaches the render target: DestroyToWindow is called, the field is set to null, and the
    /// viewbox is emptied and shrunk to zero, which CreateContent(true) undoes. A second call does
    /// nothing because of the null check.
    /// </summary>
    public void ClearContentControl()
    {
        if (D3DImageSourceSmallHWRGB != null)
        {
            D3DImageSourceSmallHWRGB.DestroyToWindow();
            D3DImageSourceSmallHWRGB = null;
            viewbox.Child = null;
            viewbox.Width = 0;
            viewbox.Height = 0;
        }
    }
    /// <summary>
    /// Tears the page down once: it ends any mapping and calls controlChange(DeviceId, false) when
    /// isChangeHost is true. It then drops the render target, clears isRGB in full screen and
    /// disposes the decoder's host image source. Next it cancels the token, removes the page from
    /// HostDevicePageDic and runs CloseAction. Recording cleanup comes last, inside a try that
    /// swallows any exception, so a failing stop cannot undo the steps before it.
    /// </summary>
    public void Close(bool isChangeHost = true)
    {
        if (isClose)
        {
            return;
        }
        isClose = true;
        if (ViewModel.IsGameing)
        {
            EndGame();
        }
        if (isChangeHost)
        {
            UIMasterControl.Instance.controlChange(ViewModel.DeviceId, false);
        }
        ClearContentControl();
        if (UIMasterControl.devicePhoneDic.TryGetValue(ViewModel.DeviceId, out var phoneControl) && !phoneControl.isStop && phoneControl.ffmpegDecoding != null)
        {
            if (ViewModel.CurrentIsFull)
            {
                phoneControl.ffmpegDecoding.isRGB = false;
            }
            phoneControl.ffmpegDecoding.DisposeImageSourceHost();
        }
        _cancellationTokenSource.Cancel();
        PublicVar.HostDevicePageDic.TryRemove(ViewModel.DeviceId,out _);
        CloseAction?.Invoke();
        try
        {
            timer?.Stop();
            timer?.Dispose();
            UIMasterControl.Instance.endRecordOperate("");
        }
        catch
        {}
    }
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    #endregion
}
