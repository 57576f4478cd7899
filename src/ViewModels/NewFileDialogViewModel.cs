/*
 * Backs a dialog for starting a new file of one of three kinds: channel markers, compensation
 * table or limit pattern. The constructor fills in default values and, depending on the file type,
 * picks an ILimits and which of the level and units inputs are shown. Ok and Cancel call a
 * delegate supplied by the caller when one is set, and otherwise close the dialog by raising
 * DialogClosing. Import lets the user pick a CSV file, builds the matching tab view model from it
 * and adds that tab to the main window. Show must come before Close, because Close clears the main
 * view model reference that Show and Import rely on.
 */
using System.Collections.ObjectModel;
using MvvmDialogs;
using MvvmDialogs.ViewModels;
using System;
using SoldaNex.Models;
using static SoldaNex.Properties.Resources;
using System.Windows;
using System.IO;

namespace SoldaNex.ViewModels
{
    public class NewFileDialogViewModel : ViewModelBase, IUserDialogViewModel
    {
        /// <summary>
        /// Set in the constructor according to the file type; it stays null for any FileType the
        /// switch does not list.
        /// </summary>
        private ILimits limits;
        private string title;
        private string name;
        private double startFrequency;
        private double stopFrequency;
        private Hertz frequencyUnits;
        private int points;
        private double level;
        private LevelUnits levelUnits;
        private bool unitsVisible;
        private bool levelVisible;
        private ObservableCollection<LevelUnits> levelUnitTypes;
        private MainWindowViewModel mainVM;
        /// <summary>
        /// Fixed at construction, it chooses both the limits object and which importer Import
        /// calls.
        /// </summary>
        private readonly FileType fileType;

        public NewFileDialogViewModel(bool isModal, FileType fileType, MainWindowViewModel mainVM)
        {
            IsModal = isModal;
            // Only dBm and dBµV are offered, and the LevelUnits default below is dBm, so a bound
            // selector starts on an item that is in the list.
            LevelUnitTypes = new ObservableCollection<LevelUnits>() { LevelUnits.dBm, LevelUnits.dBµV};
            Name = NewFileNameValue;
            FrequencyUnits = Hertz.MHz;
            LevelUnits = LevelUnits.dBm;
            StartFrequency = 1;
            StopFrequency = 6000;
            Level = -60;
            Points = 5;
            this.fileType = fileType;

            // The switch has no default case, so any other value leaves Limits null and both
            // visibility flags false.
            switch(fileType)
            {
                case FileType.ChannelMarkers:
                    {
                        Limits = new ChannelMarkerLimits();
                        // Channel markers show neither level nor units, a compensation table shows
                        // level only, and a limit pattern shows both.
                        LevelVisible = false;
                        UnitsVisible = false;
                        break;
                    }
                case FileType.CompensationTable:
                    {
                        Limits = new CompensationTableLimits();
                        LevelVisible = true;
                        UnitsVisible = false;
                        break;
                    }
                case FileType.LimitPattern:
                    {
                        Limits = new LimitPatternLimits();
                        LevelVisible = true;
                        UnitsVisible = true;
                        break;
                    }
            }
            this.mainVM = mainVM;
        }

        #region destructor

        ~NewFileDialogViewModel()
        {
            mainVM = null;
            levelUnitTypes = null;
            limits = null;
        }
        #endregion destructor
        /// <summary>
        /// Each read builds a new RelayCommand with no can-execute test, so all three commands are
        /// always enabled.
        /// </summary>
        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(p => Ok());
            }
        }
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(p => Cancel());
            }
        }
        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(p => Import());
            }
        }

        public bool IsModal { get; private set; }

        /// <summary>
        /// Lets an owner intercept closing through OnCloseRequest; without one, the dialog closes
        /// directly.
        /// </summary>
        public virtual void RequestClose()
        {
            if (OnCloseRequest != null)
            {
                OnCloseRequest(this);
            }
            else
            {
                Close();
            }
        }
        public event EventHandler? DialogClosing;

        #region Properties
        public ILimits Limits
        {
            get
            {
                return limits;
            }
            set
            {
                limits = value;
                OnPropertyChanged("Limits");
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public double StartFrequency
        {
            get => startFrequency;
            set
            {
                startFrequency = value;
                OnPropertyChanged("StartFrequency");
            }
        }
        public double StopFrequency
        {
            get => stopFrequency;
            set
            {
                stopFrequency = value;
                OnPropertyChanged("StopFrequency");
            }
        }
        public Hertz FrequencyUnits
        {
            get => frequencyUnits;
            set
            {
                frequencyUnits = value;
                OnPropertyChanged("FrequencyUnits");
            }
        }
        public int Points
        {
            get => points;
            set
            {
                points = value;
                OnPropertyChanged("Points");
            }
        }
        public double Level
        {

            get => level;
            set
            {
                level = value;
                OnPropertyChanged("Level");
            }
        }

        public LevelUnits LevelUnits
        {
            get => levelUnits;
            set
            {
                levelUnits = value;
                OnPropertyChanged("LevelUnits");
            }
        }
        public bool UnitsVisible
        {
            get => unitsVisible;
            set
            {
                unitsVisible = value;
                OnPropertyChanged("UnitsVisible");
            }
        }
        public bool LevelVisible
        {
            get => levelVisible;
            set
            {
                levelVisible = value;
                OnPropertyChanged("LevelVisible");
            }
        }

        public ObservableCollection<LevelUnits> LevelUnitTypes
        {
            get => levelUnitTypes;
            set
            {
                levelUnitTypes = value;
                OnPropertyChanged("LevelUnitTypes");
            }
        }
        #endregion Properties						
        #region delegates
        /// <summary>
        /// When one of these delegates is set, it replaces the default Close call, so it has to
        /// close the dialog itself if the dialog should close.
        /// </summary>
        public Action<NewFileDialogViewModel> OnOk { get; set; }
        public Action<NewFileDialogViewModel> OnCancel { get; set; }
        public Action<NewFileDialogViewModel> OnImport { get;  set; }
        public Action<NewFileDialogViewModel> OnCloseRequest { get; set; }
        #endregion delegates
        
        #region Events							
        public virtual void Ok()
        {

            if (OnOk != null)
            {
                OnOk(this);
            }
            else
            {
                Close();
            }
        }

        protected virtual void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel(this);
            }
            else
            {
                Close();
            }
        }

        protected virtual void Import()
        {
            string iniDir = GetFolderPath(mainVM, "IMPORTS");
            // Multiselect is off, so FileName holds a single path.
            OpenFileDialogViewModel openVM = new OpenFileDialogViewModel()
            {
                Title = ImportCSVTitle,
                Filter = "CSV File|*.csv",
                Multiselect = false,
                InitialDirectory = iniDir,
            };

            // Only a confirmed choice imports; a cancelled one leaves the dialog open.
            if (openVM.Show(mainVM.Dialogs))
            {
                // When an importer returns null, no tab is added, but the code still goes on to
                // OnImport or Close below.
                switch (fileType)
                {
                    case FileType.LimitPattern:
                        {
                            // Only the limit pattern importer receives the chosen LevelUnits; the
                            // other importers take just the path and the main view model.
                            LimitPatternViewModel? limitVM = LimitPatternViewModel.LimitPatternViewModelImportFromFile(openVM.FileName, LevelUnits, mainVM);
                            if (limitVM != null)
                            {
                                mainVM.AddTab(limitVM);
                            }
                            break;
                        }
                    case FileType.CompensationTable:
                        {
                            CompensationTableViewModel? tableVM = CompensationTableViewModel.CompensationTableViewModelImportFromFile(openVM.FileName, mainVM);
                            if (tableVM != null)
                            {
                                mainVM.AddTab(tableVM);
                            }
                            break;
                        }
                    case FileType.ChannelMarkers:
                        {
                            ChannelMarkerViewModel? markersVM = ChannelMarkerViewModel.ChannelMarkerViewModelImportFromFile(openVM.FileName, mainVM);
                            if (markersVM != null)
                            {
                                mainVM.AddTab(markersVM);
                            }
                            break;
                        }
                }

                // After an import this follows the same rule as Ok: the delegate if one is set,
                // otherwise Close.
                if (OnImport != null)
                {
                    OnImport(this);
                }
                else
                {
                    Close();
                }
            }
        }

        public void Close()
        {
            // The event is raised first and the main view model is dropped afterwards, so Show and
            // Import cannot reach it after this.
            DialogClosing?.Invoke(this, new EventArgs());
            mainVM = null;
        }
        #endregion Events
        public void Show()
        {
            // Showing means adding this instance to the main view model's Dialogs collection, so
            // this needs the reference that Close clears.
            mainVM.Dialogs.Add(this);
        }
    }
}
