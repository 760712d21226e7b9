/*
 * Handles DXM700 bootloading. The upload command opens a hex file dialog and then a modal DXM700
 * bootload window whose data context is this view model. When the window loads, the upload runs on
 * a worker thread and is followed by a per-second countdown. Below one minute, every fifth second
 * a new TCP connection asks the device for its firmware version. Success sets AllFinished, records
 * a success entry and closes the window on its dispatcher thread. The closed command clears the
 * window field and stops the timer, and the loaded handler checks that field to skip the countdown
 * once the window is gone.
 */
using Microsoft.Win32;
using Sentry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using CommsLibNetX;
using System.IO.Ports;
using System.Windows;
using System.Diagnostics;
using System.Linq;
using DXMTool.TabControlViews;
using static DX80_MH.Radio;
using static DXMXML.FirmwareNotification;

namespace DXMTool.ViewModels
{
   public class DXM700VM : DeviceVM
    {
        /// <summary>
        /// Set by the loaded command and set to null by the closed command; the timer only closes
        /// the window through this field.
        /// </summary>
        private Window? _curBootloadWindow;
        private string _currentBootloadFileName;
        /// <summary>
        /// Remaining seconds: 180 at load, minus one per tick, and rewound to 30 if zero passes
        /// without a reply.
        /// </summary>
        private int _countDownTime;
        private string _dxm700TimerText;

        /// <summary>
        /// Created only when the upload ends with the window still open; each upload creates a new
        /// one.
        /// </summary>
        private System.Threading.Timer? _currentBLTimer;

        /// <summary>
        /// Rebuilt on each poll, so these fields hold only the latest attempt.
        /// </summary>
        private Comms? dirComms;
        private DXMProtocol? dXMProto;
        private List<ISynchronousComms>? sendList;

        public System.Windows.Input.ICommand DXM700HexFileUploadCommand { get; private set; }
        public System.Windows.Input.ICommand DXM700BLWindowClosedCMD { get; set; }
        public System.Windows.Input.ICommand DXM700BLWindowLoadedCMD { get; set; }
        public System.Windows.Input.ICommand ButtonClickCMD { get; set; }

        public string DXM700TimerText
        { 
            get { return _dxm700TimerText; }
            set { _dxm700TimerText = value; NotifyPropertyChanged(); }
        }

        private bool _allFinished;
        public bool AllFinished
        {
            get { return _allFinished; }
            set { _allFinished = value; NotifyPropertyChanged(); }
        }


        public DXM700VM()
        {
            DeviceModelName = "DXM700";
            _dxm700TimerText = string.Empty;
            _currentBootloadFileName = string.Empty;
            // Cleared again on every window load, so a second upload starts from false.
            AllFinished = false;
            SerialConnectionBaudRate = 115200;
            HasDisplay = true;
            SupportsCloudSettings = true;
            SupportsMQTT = true;

            DXM700HexFileUploadCommand = new ActionCommand(DXM700HexFileUploadImpl);
            DXM700BLWindowClosedCMD = new ActionCommand(DXM700BLWindowClosedCMDImpl);
            DXM700BLWindowLoadedCMD = new ActionCommand(DXM700BLWindowLoadedCMDImpl);
            ButtonClickCMD = new ActionCommand(ButtonClickCMDImpl);
        }

        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXM700;

            SetUpRegisterCollections();

            if (firstSelection)
                this.MainTabIndex = (int)MainTabPages.Config;

            this.SupportedIOBoards = new List<MHRadioType>();
        }

        private void DXM700HexFileUploadImpl()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = "*.hex",
                Filter = "Hex file (*.hex)|*.hex",
                Title = "Upload boot hex file"
            };

            // Only a confirmed file choice proceeds; a cancel or null result is sent to Sentry as
            // an error.
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    _currentBootloadFileName = openFileDialog.FileName;

                    var dlg = new DXM700_Bootload();
                    dlg.DataContext = this;
                    // Modal: execution stays here until the window closes, and the loaded command
                    // does the upload meanwhile.
                    dlg.ShowDialog();


                }
                catch (Exception exception)
                {
                    SentrySdk.CaptureMessage(exception.Message, SentryLevel.Error);
                    SentrySdk.CaptureException(exception);
                }
            }
            else
            {
                SentrySdk.CaptureMessage("OpenFileDialog returned error", SentryLevel.Error);
            }
        }

        private async void DXM700BLWindowLoadedCMDImpl(object win)
        {
            this.AllFinished = false;
            this._countDownTime = 180;
            this._curBootloadWindow = (Window)win;

            // For 180 this gives "3:00"; the format pads seconds to two digits.
            this.DXM700TimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

            this.UploadingFW = true;
            this.DeviceRebooting = false;
            // The upload blocks a pool thread, not the UI thread; the checks below run after it
            // returns.
            await Task.Run(() => DoHexUpload(_currentBootloadFileName));
            // Only a null field is detected, which is what the closed command leaves behind.
            if (_curBootloadWindow == null)
            {
                // The window was closed during the upload, so no countdown is started.
                this.UploadingFW = false;
                return;
            }
            // Callbacks begin after 100 ms and repeat every 1000 ms; the state value 1 is not used
            // by TimerHandler.
            _currentBLTimer = new Timer(TimerHandler, 1, 100, 1000);
            this.UploadingFW = false;
            this.DeviceRebooting = true;
        }

        /// <summary>
        /// Decrements first, so the first tick shows "2:59". Polls happen at counts 55, 50 and so
        /// on down to 0, which is 12 attempts per minute-long round.
        /// </summary>
        void TimerHandler(object? timerstate)
        {
            _countDownTime--;
            DXM700TimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);
            if(_countDownTime < 60 && _countDownTime % 5 == 0)
            {
                var stopwatch = Stopwatch.StartNew();
                CancellationTokenSource source = new CancellationTokenSource();
                CancellationToken localToken = source.Token;
                dirComms = new Comms();
                // The per-message timeout policy uses the single 500 ms entry, and the target
                // comes from the shared connection's address and port.
                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, localToken, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);
                dXMProto = new DXMProtocol(dirComms);
                sendList = new List<ISynchronousComms>();

                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                sendList.Add(dXMProto);
                // The send is synchronous, so the status fields below reflect this attempt by the
                // time they are read.
                dXMProto.Send(sendList);

                string TXStatus = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                string RXStatus = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";

                // Both directions must report success; a sent request with no reply counts as
                // still rebooting.
                if (TXStatus.Contains("Success") && RXStatus.Contains("Success"))
                {
                    this.DeviceRebooting = false;
                    this.AllFinished = true;

                    BaseVM.AddToAppWatcher("Upload DXM700 boot file", BaseVM.DisplayStatus.Success, BaseVM.AppwatcherDisplay.ShowOnMain);

                    Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");
                    // The dispatcher runs the close on the window's own thread, because this
                    // callback runs on a pool thread.
                    _curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
                }
                else if (_countDownTime <= 0)
                {
                    // Example: no reply at 0 sets the count to 30, and the next ticks poll again
                    // at 25, 20 and so on, so waiting continues until a reply or a close.
                    _countDownTime = 30;
                }
                Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");

            }

            

        }

        private void CloseWindow()
        {
            _curBootloadWindow?.Close();
        }

        void DXM700BLWindowClosedCMDImpl()
        {
            _curBootloadWindow = null;
            if(_currentBLTimer != null)
            {
                // -1 for both due time and period stops the timer before disposal, so no later
                // tick runs.
                _currentBLTimer.Change(-1, -1);
                _currentBLTimer.Dispose();
            }
        }
        void ButtonClickCMDImpl()
        {
            Debug.WriteLine("DXM700 Debug mtd");
        }


    }
}
