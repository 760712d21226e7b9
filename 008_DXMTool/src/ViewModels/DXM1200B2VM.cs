/*
 * Drives the DXM1200B2 bootload flow. The upload command picks a hex file and opens a modal
 * bootload window bound to this object, and that window's loaded command runs the upload on a
 * background task. After the upload it starts a one-second countdown timer, whose callback updates
 * the remaining-time text and, in the last minute, polls the device over TCP for its firmware
 * version. A reply ends the flow and closes the window. Closing the window clears the shared
 * window reference and stops the timer.
 */
using static DX80_MH.Radio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DX80_MH;
using System.IO.Ports;
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using CommsLibNetX;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using DXMXML;
using LiquidXmlObjects.NGGatewayConfigSchema;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Sentry;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Media.Effects;

namespace DXMTool.ViewModels
{
    class DXM1200B2VM : DeviceVM
    {
        //Hex file upload command
        public ICommand DXM1200B2HexFileUploadCommand { get; private set; }


        public ICommand DXM1200BLWindowClosedCMD { get; set; }
        public ICommand DXM1200BLWindowLoadedCMD { get; set; }
        public ICommand ButtonClickCMD { get; set; }

        private Window _curBootloadWindow = null;

        private string _currentBootloadFileName = "";

        /// <summary>
        /// Seconds left in the reboot wait. It is set to 180 when the window loads, drops by one on
        /// each timer tick and is reset to 30 if it reaches zero without a reply.
        /// </summary>
        private int _countDownTime = 0;

        private string _dxm1200B2TimerText = "";

        /// <summary>
        /// Periodic timer created after the upload finishes; its callback runs on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private System.Threading.Timer _currentBLTimer = null;

        private bool _allFinished = false;
        /// <summary>
        /// Remaining time shown as minutes and zero-padded seconds; for example, 180 gives 3:00 and
        /// 65 gives 1:05.
        /// </summary>
        public string DXM1200TimerText
        {
            get => _dxm1200B2TimerText;
            set
            {
                _dxm1200B2TimerText = value;
                NotifyPropertyChanged();
            }
        }       
        public bool AllFinished
        {
            get => _allFinished;
            set
            {
                _allFinished = value;
                NotifyPropertyChanged();
            }
        }

        public DXM1200B2VM()
        {
            DeviceModelName = "DXM1200B2";

            SerialConnectionBaudRate = 115200;

            HasDisplay = true;
            SupportsCloudSettings = true;
            SupportsMQTT = true;

            _dxm1200B2TimerText = String.Empty;
            _currentBootloadFileName = String.Empty;
            AllFinished = false;

            //Hex file upload requests require rebooting the device...
            DXM1200B2HexFileUploadCommand = new ActionCommand(DXM1200B2HexFileUploadImpl);
            DXM1200BLWindowClosedCMD = new ActionCommand(DXM1200B2BLWindowClosedCMDImpl);
            DXM1200BLWindowLoadedCMD = new ActionCommand(DXM1200B2BLWindowLoadedCMDImpl);
            ButtonClickCMD = new ActionCommand(ButtonClickCMDImpl);
        }

        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            //Set current device prefix in the config file...
            BaseVM.ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM1200B2;

            //Setup Header Registers
            SetUpRegisterCollections();

            if (firstSelection)
            {
                MainTabIndex = (int)MainTabPages.Config;
            }

            //Empty IO Boards... 
            SupportedIOBoards = new List<MHRadioType>();
        }

        private void DXM1200B2HexFileUploadImpl()
        {
            //Bring up DXM1200 heaxfile upload window...
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = "*.hex",
                Filter = "Hex file (*.hex)|*.hex",
                Title = "Upload boot hex file"
            };

            // Show open file dialog box
            var result = openFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // The chosen path is kept in a field because the upload itself starts later,
                    // from the window's loaded command.
                    _currentBootloadFileName = openFileDialog.FileName;

                    var newDXMBootloadWindow = new DXMTool.TabControlViews.DXM1200_Bootload();
                    // Binding the window to this view model lets its loaded and closed commands
                    // reach the handlers below; ShowDialog blocks until the window closes.
                    newDXMBootloadWindow.DataContext = this;
                    newDXMBootloadWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    SentrySdk.CaptureMessage(e.Message, SentryLevel.Error);
                    SentrySdk.CaptureException(e);
                }
            }
            else
            {
                SentrySdk.CaptureMessage("OpenFileDialog returned error", SentryLevel.Error);
            }
        }

        private async void DXM1200B2BLWindowLoadedCMDImpl(object win)
        {
            AllFinished = false;

            _countDownTime = 180;

            // The window reference is stored before the upload so the closed command can clear it
            // while the upload is still running.
            _curBootloadWindow = (Window)win;

            DXM1200TimerText = String.Format("{0}:{1:D2}", (_countDownTime / 60), (_countDownTime % 60));

            //Notify screen that boot process in in place...
            UploadingFW = true;
            DeviceRebooting = false;

            //Run boot process...
            await Task.Run(() =>
            {
                return DoHexUpload(_currentBootloadFileName);
            });
            // If the window was closed during the upload, the closed command has already set the
            // field to null, so no countdown timer is started for a window that is gone.
            if (!ReferenceEquals(_curBootloadWindow, win))
            {
                UploadingFW = false;
                return;
            }

            //Create timer callback...
            _currentBLTimer = new System.Threading.Timer(TimerHandler, 1, 100, 1000);

            UploadingFW = false;
            DeviceRebooting = true;
        }

        private CommsLibNetX.Comms dirComms = null;
        private DXMProtocol dXMProto = null;
        private List<ISynchronousComms> sendList = null;

        private void TimerHandler(Object timerstate)
        {
            _countDownTime -= 1;

            //Display time remaining on bootload window
            DXM1200TimerText = String.Format("{0}:{1:D2}", (_countDownTime / 60), (_countDownTime % 60));
            
            //Test to see if device is back up...
            if (_countDownTime < 60 && (_countDownTime % 5) == 0)
            {
                var source = new CancellationTokenSource();
                var token = source.Token;

                // Each poll builds a fresh connection to the IP address and port held by
                // BaseVM.dxmComms, using a per-message timeout policy.
                dirComms = new CommsLibNetX.Comms();

                dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage,
                                            20,
                                            "COM2",
                                            Comms.ConnectionType.TCP,
                                            0,
                                            19200,
                                            new List<int>() { 500 },
                                            Parity.None,
                                            token,
                                            BaseVM.dxmComms.IPAddress,
                                            BaseVM.dxmComms.IPPort);

                dXMProto = new CommsLibNetX.DXMProtocol(dirComms);
                sendList = new List<ISynchronousComms>();

                dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
                sendList.Add(dXMProto);

                dXMProto.Send(sendList);

                string commandSendStatus = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                string commandReceiveStatus = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";

                // Both the send and the receive of the GetFWVers request must succeed for the
                // device to count as back up; any other result waits for the next poll.
                if (commandSendStatus.Contains("Success") && commandReceiveStatus.Contains("Success"))
                {
                    DeviceRebooting = false;
                    AllFinished = true;

                    //Log this to appwatcher...
                    BaseVM.AddToAppWatcher("Upload DXM700 boot file", BaseVM.DisplayStatus.Success, BaseVM.AppwatcherDisplay.ShowOnMain);

                    // The callback runs off the UI thread, so closing goes through the window's
                    // Dispatcher; the null check covers a window that is already closed.
                    _curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
                }
                else if(_countDownTime <= 0)
                {
                    // With no reply by zero the countdown restarts at 30, so polls go on at 25, 20
                    // and so on until the device answers or the window is closed.
                    _countDownTime = 30;             
                }
            }

        }

        private void CloseWindow()
        {
            _curBootloadWindow?.Close();
        }


        /// <summary>
        /// Runs when the bootload window closes, whether after success or not. The timer is stopped
        /// before it is disposed, and the null checks cover a close that happens before any timer
        /// was created.
        /// </summary>
        private void DXM1200B2BLWindowClosedCMDImpl()
        {
            _curBootloadWindow = null;
            //Stop timer...
            _currentBLTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _currentBLTimer?.Dispose();
        }

        private void ButtonClickCMDImpl()
        {

        }
    }
}
