/*
 * Drives a DXM1200 firmware upload from file choice to reboot check. The upload command picks a
 * hex file and opens a modal bootload window bound to this view model. The window's loaded command
 * runs the upload on a worker thread, then starts a one-second timer that counts down while the
 * device reboots and, in the last minute, polls it over TCP for its firmware version. A good reply
 * clears DeviceRebooting, sets AllFinished and closes the window. The closed command drops the
 * window reference and stops the timer. The countdown, window and timer fields are shared between
 * the UI thread and the timer callbacks.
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
	class DXM1200VM : DeviceVM
	{
		/// <summary>
		/// Set when the window loads and cleared when it closes; after the upload the loaded
		/// handler compares it with the window it was given, to see whether that window was closed
		/// meanwhile.
		/// </summary>
		private Window? _curBootloadWindow;
		private string _currentBootloadFileName;
		/// <summary>
		/// Seconds left in the reboot wait; it starts at 180 and drops by one per timer tick.
		/// </summary>
		private int _countDownTime;
		private string _dxm1200TimerText;

		/// <summary>
		/// Created only after an upload completes with its window still open; stopped and disposed
		/// by the closed command.
		/// </summary>
		private System.Threading.Timer? _currentBLTimer;

		private Comms? dirComms;
		private DXMProtocol? dXMProto;
		private List<ISynchronousComms>? sendList;

		public System.Windows.Input.ICommand DXM1200HexFileUploadCommand { get; private set; }
		public System.Windows.Input.ICommand DXM1200BLWindowClosedCMD { get; set; }
		public System.Windows.Input.ICommand DXM1200BLWindowLoadedCMD { get; set; }
	   public System.Windows.Input.ICommand ButtonClickCMD { get; set; }

		public string DXM1200TimerText
		{
			get { return _dxm1200TimerText; }
			set { _dxm1200TimerText = value; NotifyPropertyChanged(); }
		}

		private bool _allFinished;
		public bool AllFinished
		{
			get { return _allFinished; }
			set { _allFinished = value; NotifyPropertyChanged(); }
		}

		public DXM1200VM()
		{
			DeviceModelName = "DXM1200";
			SerialConnectionBaudRate = 115200;
			HasDisplay = true;
			SupportsCloudSettings = true;
			SupportsMQTT = true;
			_dxm1200TimerText = string.Empty;
			_currentBootloadFileName = string.Empty;
			AllFinished = false;

			DXM1200HexFileUploadCommand = new ActionCommand(DXM1200HexFileUploadImpl);
			DXM1200BLWindowClosedCMD = new ActionCommand(DXM1200BLWindowClosedCMDImpl);
			DXM1200BLWindowLoadedCMD = new ActionCommand(DXM1200BLWindowLoadedCMDImpl);
			this.ButtonClickCMD = new ActionCommand(ButtonClickCMDImpl);
		}

		public override void SetAsSelectedDeviceModel(bool firstSelection = false)
		{
			BaseVM.ConfigFile.CurrentDeviceType = DXMXML.FirmwareNotification.DXMPrefix.DXM1200;

			SetUpRegisterCollections();

			if(firstSelection)
				this.MainTabIndex = (int)MainTabPages.Config;

			this.SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();
		}

		private void DXM1200HexFileUploadImpl()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				DefaultExt = "*.hex",
				Filter = "Hex file (*.hex)|*.hex",
				Title = "Upload boot hex file"
			};

			// ShowDialog returns a nullable bool, so a cancel (false) and a null result both fall
			// to the else branch and are logged.
			if (openFileDialog.ShowDialog() == true)
			{
				try
				{
					_currentBootloadFileName = openFileDialog.FileName;

					var dlg = new DXM1200_Bootload();
					// Binding the window to this instance lets its commands and timer text reach
					// the fields above; ShowDialog blocks here until the window closes.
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

		private async void DXM1200BLWindowLoadedCMDImpl(object win)
		{
			this.AllFinished = false;
			this._countDownTime = 180;
			this._curBootloadWindow = (Window)win;

			// D2 pads the seconds, so 180 shows as "3:00" and 65 as "1:05".
			this.DXM1200TimerText = string.Format("{0}:{1:D2}", _countDownTime / 60, _countDownTime % 60);

			this.UploadingFW = true;
			this.DeviceRebooting = false;
			// The upload runs on the thread pool so the window stays responsive; the rest of the
			// method resumes on the UI context.
			await Task.Run(() => DoHexUpload(_currentBootloadFileName));
			// If the window was closed during the upload, the closed command has already cleared
			// this field, so no countdown starts for a window that is gone.
			if (!ReferenceEquals(this._curBootloadWindow, win))
			{
				this.UploadingFW = false;
				return;
			}
			// The first tick comes after 100 ms and then one every second; the handler ignores the
			// state argument.
			_currentBLTimer = new Timer(TimerHandler, 1, 100, 1000);
			this.UploadingFW = false;
			this.DeviceRebooting = true;
		}

		/// <summary>
		/// Runs on a thread-pool thread. Counting down from 180, the first poll happens when the
		/// count reaches 55, about two minutes in, and polls repeat at 50, 45 and so on down to 0.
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
				// Each poll opens a new TCP connection to the address and port of the shared
				// connection, so a device that is still booting only fails this one attempt.
				dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, "COM2", Comms.ConnectionType.TCP, 0, 19200, new List<int> { 500 }, Parity.None, localToken, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);
				dXMProto = new DXMProtocol(dirComms);
				sendList = new List<ISynchronousComms>();

				dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
				dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
				sendList.Add(dXMProto);
				dXMProto.Send(sendList);

				string TXStatus = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
				string RXStatus = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";

				if (TXStatus.Contains("Success") && RXStatus.Contains("Success"))
				{
					this.DeviceRebooting = false;
					this.AllFinished = true;

					BaseVM.AddToAppWatcher("Upload DXM700 boot file", BaseVM.DisplayStatus.Success, BaseVM.AppwatcherDisplay.ShowOnMain);

					Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");
					// The window belongs to the UI thread, so closing it from this timer thread
					// goes through its dispatcher.
					_curBootloadWindow?.Dispatcher.Invoke(CloseWindow);
				}
				else if (_countDownTime <= 0)
				{
					// If there is still no reply at zero, the count goes back to 30. Polling then
					// resumes at 25, 20 and so on down to 0, and this repeats until a poll
					// succeeds or the window closes.
					_countDownTime = 30;
				}
				Debug.WriteLine($"Elapsed time: {stopwatch.ElapsedMilliseconds}, Result: {TXStatus + ";" + RXStatus}, CountdownVal: {_countDownTime}");

			}



		}

		private void CloseWindow()
		{
			_curBootloadWindow?.Close();
		}

		void DXM1200BLWindowClosedCMDImpl()
		{
			_curBootloadWindow = null;
			if (_currentBLTimer != null)
			{
				// Change(-1, -1) stops any further callbacks before the timer is disposed.
				_currentBLTimer.Change(-1, -1);
				_currentBLTimer.Dispose();
			}
		}
		void ButtonClickCMDImpl()
		{
			Debug.WriteLine("DXM1200 Debug mtd");
		}
	}
}
