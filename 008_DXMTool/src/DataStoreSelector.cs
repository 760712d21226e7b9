/*
 * Combo box of local registers from the shared BaseVM._configFile register file, filtered by
 * abstraction type. Each Include flag setter rebuilds ItemsSource at once unless
 * SkipItemsSourceUpdates is true. Items display DataStoreName and select by ID, so SelectedValue
 * is a register ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DXMTool.ViewModels;
using DXMXML;

namespace DXMTool
{
    /// <summary>
    /// Data selector combo box control. Should only be used with LocalRegisterPresenter objects.
    /// </summary>
    public class DataStoreSelector : ComboBox
    {
        private bool _includeInputs = false;
        private bool _includeOutputs  = false;
        private bool _includeStorage = false;
        private bool _skipItemsSourceUpdates = false;
        private bool _includeNoneOption = false;
        /// <summary>
        /// A single shared ID-0 entry with an empty name. It is placed first when IncludeNoneOption
        /// is set, so choosing it yields SelectedValue 0.
        /// </summary>
        private static readonly LocalRegisterPresenter zeroRegister = new LocalRegisterPresenter(0, "", false,
            LocalRegisterPresenter.RegisterIs.Normal);

        public static readonly DependencyProperty MinContiguousRegNumProperty = DependencyProperty.Register(
            nameof(MinContiguousRegNum),
            typeof(int),
            typeof(DataStoreSelector),
            new PropertyMetadata(0));

        public bool IncludeInputs
        {
            get => _includeInputs;
            set
            {
                _includeInputs = value;
                UpdateDataSource();
            }
        }

        public bool IncludeOutputs
        {
            get => _includeOutputs;
            set
            {
                _includeOutputs = value;
                UpdateDataSource();
            }
        }

        public bool IncludeStorage
        {
            get => _includeStorage;
            set
            {
                _includeStorage = value;
                UpdateDataSource();
            }
        }

        /// <summary>
        /// Setting this never triggers a rebuild. To suppress rebuilds it must be true before the
        /// Include flags are set, and turning it off keeps the last list until another flag
        /// changes.
        /// </summary>
        public bool SkipItemsSourceUpdates
        {
            get => _skipItemsSourceUpdates;
            set => _skipItemsSourceUpdates = value;
        }

        public bool IncludeNoneOption
        {
            get => _includeNoneOption;
            set
            {
                _includeNoneOption = value;
                UpdateDataSource();
            }
        }

        public int MinContiguousRegNum
        {
            get => (int)GetValue(MinContiguousRegNumProperty);
            set
            {
                SetValue(MinContiguousRegNumProperty, value);
                UpdateDataSource();
            }
        }

        public DataStoreSelector() : base()
        {
            DisplayMemberPath = nameof(LocalRegisterPresenter.DataStoreName);
            SelectedValuePath = nameof(LocalRegisterPresenter.ID);
            Focusable = false;
            IsEditable = true;
            IsReadOnly = true;

            // At construction IncludeNoneOption still holds its false default, so the placeholder
            // text is set. IsEditable with IsReadOnly lets it show while no item is chosen.
            if (!IncludeNoneOption)
            {
                Text = "-- Select --";
            }
        }

        private void UpdateDataSource()
        {
            if (!SkipItemsSourceUpdates)
            {
                // With no Include flag set this list stays empty, so only the none entry, if
                // enabled, remains.
                List<LocalRegisterPresenter.RegAbstractionType> abstractionTypesToInclude = new List<LocalRegisterPresenter.RegAbstractionType>();
                if (IncludeInputs) abstractionTypesToInclude.Add(LocalRegisterPresenter.RegAbstractionType.Input);
                if (IncludeOutputs) abstractionTypesToInclude.Add(LocalRegisterPresenter.RegAbstractionType.Output);
                if (IncludeStorage) abstractionTypesToInclude.Add(LocalRegisterPresenter.RegAbstractionType.Storage);

                // The sequence is lazy, so the register filter runs whenever the combo box
                // enumerates it. E.g. IncludeInputs and IncludeNoneOption both true give the ID-0
                // entry followed by every Input register, in the dictionary's enumeration order.
                ItemsSource = (IncludeNoneOption ? new LocalRegisterPresenter[] { zeroRegister } : [])
                    .Concat(BaseVM._configFile.RegisterFile.LocalRegisters.Values
                       .Where(register => abstractionTypesToInclude.Contains(register.AbstractionType)));
            }
        }
    }
}
