/*
 * Wraps one IO board input together with its position and an ExtendedInputReadVM, and handles the
 * switch-power selection. The selected switch-power index is static, so all wrappers share one
 * value, and changes to it are raised through a static event that WPF bindings can follow. The
 * checked command either stores the new index or, when the input has no switch-power flag set,
 * resets the index and clears the extended read bits.
 */
using DX80_MH;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DXMTool.CustomControlViewModels;

namespace DXMTool.ViewModels
{
    public class IOBoardInputWrapper : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field shared by all instances; write through the property so that the static
        /// change event fires.
        /// </summary>
        private static int _switchPowerInputIndex = 0;
        public Input Input { get; private set; }
        public ExtendedInputReadVM ExtendedReadVM { get; private set; }
        public int InputIndex { get; private set; }

        public static int SwitchPowerInputIndex 
        {
            get => _switchPowerInputIndex;
            set 
            {
                _switchPowerInputIndex = value;
                NotifyStaticPropertyChanged("SwitchPowerInputIndex");
            }
        }

        //Command for switch power inputs checked event
        public ICommand SwitchPowerCheckedCommand { get; private set; }

        public void SwitchPowerChecked(object newIndex)
        {
            // Arguments that are null or not boxed ints are ignored, leaving the index and the
            // input unchanged.
            if(newIndex != null && newIndex is int)
            {
                if(Input.SP1 || Input.SP2 || Input.SP3 || Input.SP4)
                {
                    SwitchPowerInputIndex = (int)newIndex;
                    return;
                }

                // With none of SP1 to SP4 set, the selection falls back to 0 and the extended read
                // bit field is cleared; the checkbox view model is then refreshed to match.
                SwitchPowerInputIndex = 0;
                Input.ExtendedInReadBitField = 0;
                ExtendedReadVM.UpdateCheckBoxStates();
            }
        }

        public IOBoardInputWrapper(Input inputIn, int inputIndexIn)
        {
            Input = inputIn;
            InputIndex = inputIndexIn;
            ExtendedReadVM = new ExtendedInputReadVM(Input);
            SwitchPowerCheckedCommand = new ActionCommand(this.SwitchPowerChecked);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // --- Static property-changed handling ---
        public static event System.EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static void NotifyStaticPropertyChanged(string propertyName)
        {
            System.EventHandler<PropertyChangedEventArgs> handler = StaticPropertyChanged;

            if(handler != null)
            {
                // The sender is null because the property belongs to the type, not to an instance.
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
