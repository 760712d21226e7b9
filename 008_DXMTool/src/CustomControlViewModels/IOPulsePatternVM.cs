using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using DXMXML;
using DX80_MH;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// Provides interactions between an IO board's flash pattern and the IOPulsePattern View.
    /// </summary>
    public class IOPulsePatternVM : INotifyPropertyChanged
    {
        #region Backing Variables

        // The IO board whose flash pattern is edited
        private readonly DX80_MH.Radio ioBoard;
        // Index of the flash pattern that is edited
        private readonly int flashPatternIndex;

        // Backing variable for the io pulses field
        private ObservableCollection<IOPulse> _ioPulses;
        // Backing variable for when an io pulse is selected
        private int _ioPulseSelectedIndex;

        // Backing variable for the low bit field
        private ulong _lowBitField;
        // Backing variable for the high bit field
        private ulong _highBitField;

        #endregion

        #region Commands

        /// <summary>
        /// Binded to the Add Command button commands.
        /// </summary>
        public ICommand AddNewIOPulseCommand { get; private set; }

        /// <summary>
        /// Binded to the Delete Command button commands.
        /// </summary>
        public ICommand DeleteSelectedIOPulseCommand { get; private set; }

        /// <summary>
        /// Binded to the Move Up Command button commands.
        /// </summary>
        public ICommand MoveUpSelectedIOPulseCommand { get; private set; }

        /// <summary>
        /// Binded to the Move Down Command button commands.
        /// </summary>
        public ICommand MoveDownSelectedIOPulseCommand { get; private set; }

        #endregion

        /// <summary>
        /// Time step in milliseconds of the IO Pulse
        /// </summary>
        public int TimeStepMS { get; private set; }

        /// <summary>
        /// Backing variable for the io pulses field
        /// </summary>
        public ObservableCollection<IOPulse> IOPulses
        {
            get { return _ioPulses; }
            set { _ioPulses = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variable for when an io pulse is selected
        /// </summary>
        public int IOPulseSelectedIndex
        {
            get { return _ioPulseSelectedIndex; }
            set { _ioPulseSelectedIndex = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variable for the low bit field
        /// </summary>
        public ulong LowBitField
        {
            get { return _lowBitField; }
            set { _lowBitField = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variable for the high bit field
        /// </summary>
        public ulong HighBitField
        {
            get { return _highBitField; }
            set { _highBitField = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="ioBoardIn">The IO-Link board to modify.</param>
        /// <param name="flashPatternIndexIn">The flash pattern to modify.</param>
        public IOPulsePatternVM(DX80_MH.Radio ioBoardIn, int flashPatternIndexIn)
        {
            ioBoard = ioBoardIn;
            flashPatternIndex = flashPatternIndexIn;

            // Each bit of the pattern covers 10 ms. The 128 bits, Low first and then High, span 0
            // to 1270 ms.
            TimeStepMS = 10;
            IOPulses = new ObservableCollection<IOPulse>();

            // Register commands
            AddNewIOPulseCommand = new ActionCommand(AddNewIOPulse);
            DeleteSelectedIOPulseCommand = new ActionCommand(DeleteSelectedIOPulse);
            MoveUpSelectedIOPulseCommand = new ActionCommand(MoveUpSelectedIOPulse);
            MoveDownSelectedIOPulseCommand = new ActionCommand(MoveDownSelectedIOPulse);
        }

        #region Methods

        private void AddNewIOPulse()
        {
            // A new pulse covers the full range, so every bit is set until the pulse is edited.
            this.IOPulses.Add(new IOPulse(this, 0, 1270)); // Last bit (bit 127) is 1270 ms

            // Every list edit rewrites the board's pattern at once. There is no separate apply
            // step.
            UpdateIOPulsePatternLogic();
        }
        private void DeleteSelectedIOPulse()
        {
            // Check that the index is not out of bounds
            if ((this.IOPulseSelectedIndex > -1) && (this.IOPulseSelectedIndex < this.IOPulses.Count))
            {
                // Remove the selected command
                this.IOPulses.RemoveAt(this.IOPulseSelectedIndex);
            }

            // This also runs when nothing was removed. Rebuilding from the same list gives the
            // same bits.
            UpdateIOPulsePatternLogic();
        }
        private void MoveUpSelectedIOPulse()
        {
            // Check that the index is not at the top or out of bounds
            if ((this.IOPulseSelectedIndex > 0) && (this.IOPulseSelectedIndex < this.IOPulses.Count))
            {
                int newIndex = this.IOPulseSelectedIndex - 1;

                // Get the selected command
                IOPulse ioPulse = this.IOPulses[this.IOPulseSelectedIndex - 1];
                // Move this command into the slot of the command that is directly above this one.
                this.IOPulses[this.IOPulseSelectedIndex - 1] = this.IOPulses[this.IOPulseSelectedIndex];
                // Move the command above down to this slot.
                this.IOPulses[this.IOPulseSelectedIndex] = ioPulse;

                // Update the selected index to reflect position.
                this.IOPulseSelectedIndex = newIndex;
            }

            // Order does not affect the bitfields, because pulses are ORed together. The rebuild
            // only keeps the board in step.
            UpdateIOPulsePatternLogic();
        }
        private void MoveDownSelectedIOPulse()
        {
            // Check that the index is not at the bottom or out of bounds
            if ((this.IOPulseSelectedIndex > -1) && (this.IOPulseSelectedIndex < this.IOPulses.Count - 1))
            {
                int newIndex = this.IOPulseSelectedIndex + 1;

                // Get the selected command
                IOPulse ioPulse = this.IOPulses[this.IOPulseSelectedIndex + 1];
                // Move this command into the slot of the command that is directly below this one.
                this.IOPulses[this.IOPulseSelectedIndex + 1] = this.IOPulses[this.IOPulseSelectedIndex];
                // Move the command below up to this slot.
                this.IOPulses[this.IOPulseSelectedIndex] = ioPulse;

                // Update the selected index to reflect position.
                this.IOPulseSelectedIndex = newIndex;
            }

            UpdateIOPulsePatternLogic();
        }

        /// <summary>
        /// Rebuilds the bit fields from the IO pulses, and writes them to the board's flash pattern.
        /// </summary>
        public void UpdateIOPulsePatternLogic()
        {
            // Both fields are cleared and rebuilt from all pulses. Overlapping pulses simply
            // merge.
            this.LowBitField = 0;
            this.HighBitField = 0;

            foreach (IOPulse ioPulse in IOPulses)
            {
                // Both ends are inclusive and are truncated to a step. Example: 20 to 45 ms sets
                // bits 2, 3 and 4.
                for(int i = ioPulse.StartTime / TimeStepMS; i <= ioPulse.EndTime / TimeStepMS; i++)
                {
                    // Bits 0 to 63 go into Low and 64 to 127 into High. Example: 1270 ms gives i =
                    // 127, which is High bit 63.
                    if(i < 64)
                    {
                        this.LowBitField |= (1ul << i);
                    }
                    else
                    {
                        this.HighBitField |= (1ul << (i - 64));
                    }
                }
            }

            // This writes straight into the board's stored flash pattern.
            this.ioBoard.FlashPatterns[this.flashPatternIndex].Low = this.LowBitField;
            this.ioBoard.FlashPatterns[this.flashPatternIndex].High = this.HighBitField;
        }

        /// <summary>
        /// Rebuilds pulses from the board's stored pattern. Each run of consecutive set bits
        /// becomes one pulse, from its first bit to its last bit times 10 ms. Example: Low =
        /// 0b11100 gives one pulse from 20 to 40 ms. New pulses are appended, and IOPulses is not
        /// cleared first.
        /// </summary>
        public void GenerateIOPulsesFromBits()
        {
            LowBitField = ioBoard.FlashPatterns[this.flashPatternIndex].Low;
            HighBitField = ioBoard.FlashPatterns[this.flashPatternIndex].High;

            int activeStartInd = -1;
            int activeEndInd = 0;

            for(int i = 0; i <= 128; i++)
            {
                bool isActive = (i < 64) && (((LowBitField >> i) & 1ul) == 1) || 
                                (i > 63) && (i < 128) && (((HighBitField >> (i - 64)) & 1ul) == 1);
                if (isActive)
                {
                    // Only the first set bit of a run fixes its start. Later set bits only move
                    // the end.
                    if (activeStartInd < 0) { activeStartInd = i; }

                    activeEndInd = i;
                }
                else
                {

                    // A clear bit closes any open run, which is added as one pulse in
                    // milliseconds.
                    if(activeStartInd > -1)
                    {
                        IOPulses.Add(new IOPulse(this, activeStartInd * TimeStepMS, activeEndInd * TimeStepMS));
                        activeStartInd = -1;
                    }
                }
            }
        }

        #endregion

        #region PropertyChanged Code

        /// <summary>
        /// Mark property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary />
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// An IO Link board IO Pulse type
    /// </summary>
    public class IOPulse : INotifyPropertyChanged
    {
        // Start time of this IO Pulse, in ms.
        private int _startTime;
        // End time of this IO Pulse, in ms
        private int _endTime;

        // Reference to the command editor that spawned this command
        IOPulsePatternVM vmRef;

        /// <summary>
        /// Constructor that takes in all fields.
        /// </summary>
        /// <param name="vmRefIn">The View Model that contains this IO Pulse.</param>
        /// <param name="startTimeIn">The start time of the IO Pulse, in milliseconds.</param>
        /// <param name="endTimeIn">The end time of the IO Pulse, in milliseconds.</param>
        public IOPulse(IOPulsePatternVM vmRefIn, int startTimeIn, int endTimeIn)
        {
            // vmRef supplies the time step and rebuilds the pattern on every edit, so it must not
            // be null.
            vmRef = vmRefIn;

            // The constructor stores times as given, with no snapping, clamping or pattern
            // rewrite. Callers should pass values in 0 to 1270 on the 10 ms grid.
            _startTime = startTimeIn;
            _endTime = endTimeIn;
        }

        /// <summary>
        /// The IO Start time.
        /// </summary>
        public int StartTime
        {
            get { return _startTime; }
            set 
            {
                // Snaps to the time step in the direction of the change. Example from a start of
                // 20: 23 becomes 30, and 17 becomes 10.
                if (value > _startTime)
                    value += (vmRef.TimeStepMS - (value % vmRef.TimeStepMS)) % vmRef.TimeStepMS;
                else
                    value -= value % vmRef.TimeStepMS;

                // Clamped to 0 to 1270 ms, the range the 128 bits cover. The end is then raised if
                // needed, so StartTime never exceeds EndTime.
                _startTime = Math.Max(Math.Min(value, 1270), 0);
                _endTime = Math.Max(_startTime, _endTime);
                // The board pattern is rewritten before the view is notified.
                vmRef.UpdateIOPulsePatternLogic();
                NotifyPropertyChanged();
                // The start change may have pushed EndTime up, so its binding is refreshed too.
                NotifyPropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// The IO End time.
        /// </summary>
        public int EndTime
        {
            get { return _endTime; }
            set 
            {
                if (value > _endTime)
                    value += (vmRef.TimeStepMS - (value % vmRef.TimeStepMS)) % vmRef.TimeStepMS;
                else
                    value -= value % vmRef.TimeStepMS;

                _endTime = Math.Max(Math.Min(value, 1270), 0);
                // Lowers the start if needed, so StartTime stays at or below EndTime after any
                // set.
                _startTime = Math.Min(_startTime, _endTime);
                vmRef.UpdateIOPulsePatternLogic();
                NotifyPropertyChanged();
                NotifyPropertyChanged("StartTime");
            }
        }

        #region PropertyChanged Code

        /// <summary>
        /// Mark property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary />
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
