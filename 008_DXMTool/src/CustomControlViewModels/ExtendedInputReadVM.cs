using System.Runtime.CompilerServices;
using DXMXML;
using DX80_MH;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Media.Converters;
using System.Numerics;
using Microsoft.VisualBasic;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using System.Configuration.Provider;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// View model for the Extended Input read control.
    /// </summary>
    public partial class ExtendedInputReadVM : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        // input that this viewer was generated from
        private DX80_MH.Input input;

        // Backing variable containing array of all bits of the extended input bitfield
        private bool[] _checkBoxStates;
        // Backing variable containing an array of all of which checkboxes should be visible based on the currently used inputs
        private bool[] _checkBoxesVisible;
        // Backing variable containing an array of all available inputs on a device
        private List<int> _availableInputs;

        /// <summary>
        /// Backing variable containing array of all bits of the extended input bitfield
        /// </summary>
        public bool[] CheckBoxStates
        {
            get { return _checkBoxStates; }
            set { _checkBoxStates = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Backing variable containing an array of all of which checkboxes should be visible based on the currently used inputs
        /// </summary>
        public bool[] CheckBoxesVisible
        {
            get { return _checkBoxesVisible; }
            set 
            { 
                _checkBoxesVisible = value; NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Backing variable containing an array of all available inputs on a device
        /// </summary>
        public List<int> AvailableInputs
        {
            get { return _availableInputs; }
            set { _availableInputs = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Default constructor. Sets up checkboxes, based on the provided DX80 Input instance.
        /// </summary>
        /// <param name="inputIn">The source input instance.</param>
        public ExtendedInputReadVM(DX80_MH.Input inputIn)
        {
            InitializeComponent();
            input = inputIn;
            AvailableInputs = input.AvailableInputs;

            // One entry per bit of the 16-bit extended input bitfield. Index 0 is bit 0.
            CheckBoxStates = new bool[16];
            CheckBoxesVisible = new bool[16];

            foreach (int i in AvailableInputs) 
            { 
                // Input numbers are 1-based, so input 1 shows box 0. A number outside 1 to 16
                // throws IndexOutOfRangeException here.
                CheckBoxesVisible[i - 1] = true;
            }
            // Writing array elements in place raises no change event, so the binding is refreshed
            // here by hand.
            NotifyPropertyChanged("CheckBoxesVisible");

            UpdateInputBitFieldCommand = new ActionCommand(UpdateInputBitField);
            // Must run after input is assigned, because UpdateCheckBoxStates reads it without a
            // null check.
            UpdateCheckBoxStates();
        }

        #region Methods and Commands

        /// <summary>
        /// Command for when a checkbox state is changed.
        /// </summary>
        public ICommand UpdateInputBitFieldCommand { get; private set; }

        /// <summary>
        /// Goes through each checkbox, determines its state, and adds it to a 16 bit bitfield.  Once the 16 bit final
        /// result is generated, the result is put into the input.
        /// </summary>
        private void UpdateInputBitField()
        {
            ushort num = 0;
            // Go through CheckBoxStates
            for (int x = 0; x < 16; x++)
            {
                // If this checkbox is set, then the bit corresponding to it should be set.
                // i.e. if CheckBoxStates[0] == true, then the bit at 0b00 should be 1.
                if (CheckBoxStates[x] == true)
                {
                    // Example: with boxes 0 and 2 checked, num becomes 0b101, which is 5.
                    num |= Convert.ToUInt16(1 << x);
                }
            }
            // Update the device's ExtendedInReg
            if (input is not null)
            {
                input.ExtendedInReadBitField = num;
                // The boxes are re-read from the input so they show the value it actually holds.
                UpdateCheckBoxStates();
            }
        }

        /// <summary>
        /// Updates the states of the checkboxes, based on the input's ExtendedInReg bitfield.
        /// </summary>
        public void UpdateCheckBoxStates()
        {
            // Go through the checkboxes, and update their status according to the ExtendedInReg bitfield.
            // i.e. if bit 0x00 is set in the ExtendedInReg, then CheckBoxStates[0] should be "checked" (i.e. true).
            for (int x = 0; x < 16; x++)
            {
                // The shift binds tighter than &, so this tests bit x. Example: a field of 5
                // checks boxes 0 and 2.
                CheckBoxStates[x] = (input.ExtendedInReadBitField >> x & 1) == 1 ? true : false;
            }
            // Update the checkbox states.
            NotifyPropertyChanged("CheckBoxStates");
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
}
