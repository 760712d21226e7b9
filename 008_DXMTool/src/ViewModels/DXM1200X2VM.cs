/*
 * Runs the DXM1200X2 firmware upload. A hex file is chosen, a modal bootload window bound to this
 * view model is opened, the upload runs off the UI thread, and a one-second countdown follows. In
 * the countdown's last minute the device is polled over TCP for its firmware version until it
 * answers. A successful reply sets AllFinished and closes the window through its dispatcher.
 * Closing the window clears the window reference and stops the timer. After the countdown starts,
 * the progress messages gathered during the load are sent to Sentry as an info event.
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

namespace DXMTool.ViewModels
{
	class DXM1200X2VM : DeviceVM
	{
		/// <summary>
		/// Holds the window passed to the loaded command until the closed command clears it; the
		/// identity check after the upload relies on that.
		/// </summary>
		private Window? _curBootloadWindow;
		private string _currentBootloadFileName;
		/// <summary>
		/// Seconds remaining, set to 180 on load and decremented on each tick; it can be rewound to
		/// 30.
		/// </summary>
		private int _countDownTime;
		private string _dxm1200X2TimerText;

		private System.Threading.Timer? _currentBLTimer;

		private Comms? dirComms;
		private DXMProtocol? dXMProto;
		private List<ISynchronousComms>? sendList;

		public System.Windows.Input.ICommand DXM1200X2HexFileUploadCommand { get; private set; }
		/// <summary>
		/// These command names match those of the DXM1200 view model, since both open the same
		/// bootload window type.
		/// </summary>
		public System.Windows.Input.ICommand DXM1200BLWindowClosedCMD { get; set; }
		public System.Windows.Input.ICommand DXM1200BLWindowLoadedCMD { get; set; }
	   public System.Windows.Input.ICommand ButtonClickCMD { get; set; }

		public string DXM1200TimerText
		{
			get { return _dxm1200X2TimerText; }
			set { _dxm1200X2TimerText = value; NotifyPropertyChanged(); }
		}

		private bool _allFinished;
		public bool AllFinished
		{
			get { return _allFinished; }
			set { _allFinished = value; NotifyPropertyChanged(); }
		}

		public DXM1200X2VM()
		{
			DeviceModelName = "DXM1200X2";
			SerialConnectionBaudRate = 115200;
			HasDisplay = true;
			SupportsCloudSettings = true;
			SupportsMQTT = true;
			_dxm1200X2TimerText = string.Empty;
			_currentBootloadFileName = string.Empty;
			AllFinished = false;

			DXM1200X2HexFileUploadCommand = new ActionCommand(DXM1200X2HexFileUploadImpl);
			DXM1200BLWindowClosedCMD = new ActionCommand(DXM1200X2BLWindowClosedCMDImpl);
			DXM1200BLWindowLoadedCMD = new ActionCommand(DXM1200X2BLWindowLoadedCMDImpl);
			this.ButtonClickCMD = new ActionCommand(ButtonClickCMDImpl);
		}

		public override void SetAsSelectedDeviceModel(bool firstSelection = false)
		{
			BaseVM.ConfigFile.CurrentDeviceType = DXMXML.FirmwareNotification.DXMPrefix.DXM1200X2;

			SetUpRegisterCollections();

			if(firstSelection)
				this.MainTabIndex = (int)MainTabPages.Config;

			this.SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();
		}

		private void DXM1200X2HexFileUploadImpl()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				DefaultExt = "*.hex",
				Filter = "Hex file (*.hex)|*.hex",
				Title = "Upload boot hex file"
			};

			// Any result other than true, including a cancel, is logged as an error instead of
			// starting the upload.
			if (openFileDialog.ShowDialog() == true)
			{
				try
				{
					_currentBootloadFileName = openFileDialog.FileName;

					var dlg = new DXM1200_Bootload();
					// With the data context set, the window's bindings resolve against this
					// instance. The call blocks until the window closes, and exceptions raised
					// while showing it are reported to Sentry.
					dlg.DataContext = this;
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

		private async void DXM1200X2BLWindowLoadedCMDImpl(object win)
		{
			// Collects progress messages during the load; they are only sent if the method reaches
			// the end without returning early.
			List<string> debugStrs = new List<string>();
			debugStrs.Add($"Starting DXMR90x Upload");
			this.AllFinished = false;
			this._countDownTime = 180;
			this._curBootloadWindow = (Window)win;

			this.DXM1200TimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

			this.UploadingFW = true;
			this.DeviceRebooting = false;
			// The blocking upload runs on a worker thread, and the method continues on the UI
			// context once it ends.
			await Task.Run(() => DoHexUpload(_currentBootloadFileName));
			// A closed window leaves this field null or pointing at another window, so the method
			// stops here without a countdown and without a Sentry event.
			if (!ReferenceEquals(this._curBootloadWindow, win))
			{
				this.UploadingFW = false;
				return;
			}
			// The first callback comes 100 ms from now and then one every 1000 ms.
			_currentBLTimer = new Timer(TimerHandler, 1, 100, 1000);
			this.UploadingFW = false;
			this.DeviceRebooting = true;

			debugStrs.Add($"DXM1200X2 After Reboot after Upload");
			Dictionary<string, string> debug_data = new Dictionary<string, string>();

			// Messages become keys Msg_0, Msg_1 and so on, in the order they were added; the two
			// added above give two entries.
			for (int i = 0; i < debugStrs.Count; i++)
			{
				string keyu = $"Msg_{i}"; ;
				debug_data.Add(keyu, debugStrs[i]);
			}

			BaseVM.SendSentryEvent("DXM1200X2UploadInfo", debug_data, SentryLevel.Info);

		}

		/// <summary>
		/// Each tick decrements the count and updates the text. From 180, the first poll is at 55
		/// and the next ones at every multiple of 5 down to 0.
		/// </summary>
		void TimerHandler(object? timerstate)
		{
			_countDownTime--;
			DXM1200TimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);
			if (_countDownTime < 60 && _countDownTime % 5 == 0)
			{
				var stopwatch = Stopwatch.StartNew();
				CancellationTokenSource source = new CancellationTokenSource();
				CancellationToken localToken = source.Token;
				dirComms = new Comms();
				// A fresh TCP connection per poll, aimed at the address and port held by the
				// shared connection, with one 500 ms timeout entry.
				dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, localToken, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);
				dXMProto = new DXMProtocol(dirComms);
				sendList = new List<ISynchronousComms>();

				dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
				dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
				sendList.Add(dXMProto);
				dXMProto.Send(sendList);

				string TXStatus = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
				string RXStatus = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";

				// The device counts as back only when both the send and the receive report
				// success.
				if (TXStatus.Contains("Success") && RXStatus.Contains("Success"))
				{
					this.DeviceRebooting = false;
					this.AllFinished = true;

					BaseVM.AddToAppWatcher("Upload DXM700 boot file", BaseVM.DisplayStatus.Success, BaseVM.AppwatcherDisplay.ShowOnMain);

					Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");
					// Dispatcher.Invoke moves the close onto the window's UI thread, since this
					// runs on a timer thread.
					_curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
				}
				else if (_countDownTime <= 0)
				{
					// A failed poll at zero restarts the last 30 seconds, so polling continues
					// every 5 seconds with no final limit.
					_countDownTime = 30;
				}
				Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");

			}



		}

		private void CloseWindow()
		{
			_curBootloadWindow?.Close();
		}

		void DXM1200X2BLWindowClosedCMDImpl()
		{
			_curBootloadWindow = null;
			if (_currentBLTimer != null)
			{
				// Timeout value -1 halts the timer before it is disposed, so no callback touches
				// the closed window.
				_currentBLTimer.Change(-1, -1);
				_currentBLTimer.Dispose();
			}
		}
		void ButtonClickCMDImpl()
		{
			Debug.WriteLine("DXM1200X2 Debug mtd");
		}
	}
}
