/*
 * Drives the main window of a tabbed editor. It owns the collection of tab view models, tracks
 * which tab is selected, and copies that tab's save, print and export abilities into its own flags
 * so the command buttons enable and disable. Menu commands create or open tabs through static
 * methods on the tab view models, passing this object, and turn any failure into a warning message
 * box. Tab events are hooked when a tab is added and unhooked when it closes, so a tab can ask to
 * close itself, report validation changes or open another tab. Closing one tab or the whole window
 * runs through a single routine that asks whether to save changed work and can cancel the
 * shutdown.
 */
using Microsoft.Win32;
using SoldaNex.Models;
using SoldaNex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Utility;

namespace SoldaNex.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {

        /// <summary>
        /// Same instance as Tabs. The constructor hooks its CollectionChanged before exposing it,
        /// so every tab added from then on gets its CloseRequested handler.
        /// </summary>
        private readonly ObservableCollection<ITabWindowViewModel> tabs;
        public ObservableCollection<ITabWindowViewModel> Tabs { get; }
        /// <summary>
        /// Index into Tabs of the active tab. It can hold a value outside the collection's range,
        /// and in that case the setter clears the CanSave, CanPrint and CanExport flags.
        /// </summary>
        private int selectedTab;

        #region ICommand Definitions

        /// <summary>
        /// Every command property builds a new RelayCommand each time it is read. This command's
        /// CanExecute reads the cached CanPrint flag, which follows the selected tab.
        /// </summary>
        public ICommand PrintCommand
        {
            get
            {
                return new RelayCommand(e => PrintTab(), p => CanPrintFunc());
            }
        }

        /// <summary>
        /// Forwards the mouse event to whichever tab is selected; see MouseUp and MouseDown.
        /// </summary>
        public ICommand MouseUpCommand
        {
            get
            {
                return new RelayCommand(e => MouseUp());
            }
        }

        public ICommand MouseDownCommand
        {
            get
            {
                return new RelayCommand(e => MouseDown());
            }
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                return new RelayCommand(e => Exit());
            }
        }

        /// <summary>
        /// Enabled from the CanSave flag. SaveAsFileCommand uses the same flag, so Save As is
        /// available exactly when Save is.
        /// </summary>
        public ICommand SaveFileCommand
        {
            get
            {
                return new RelayCommand(p => SaveFile(), p => CanSaveFunc());
            }
        }
        public ICommand SaveAsFileCommand
        {
            get
            {
                return new RelayCommand(p => SaveAsFile(), p => CanSaveAsFunc());
            }
        }
        public ICommand ExportFileCommand
        {
            get
            {
                return new RelayCommand(p => ExportFile(), p => CanExportFunc());
            }
        }

        /// <summary>
        /// Enabled only while no live image tab is open, so this command can never create a second
        /// live image tab.
        /// </summary>
        public ICommand NewLiveImageCommand
        {
            get
            {
                return new RelayCommand(p => NewLiveImage(), p => CanNewLiveImage());
            }
        }

        /// <summary>
        /// The two open commands that follow differ only in the level unit they pass to the limit
        /// pattern loader, dBm or dBµV.
        /// </summary>
        public ICommand NewLimitPatternCommand => new RelayCommand(p => NewLimitPattern());
        public ICommand OpenLimitPatterndBmCommand => new RelayCommand((p) => OnOpenLimitPatterndBm());
        public ICommand OpenLimitPatterndBuVCommand => new RelayCommand((p) => OnOpenLimitPatterndBuV());

        public ICommand NewCompensationTableCommand => new RelayCommand((p) => NewCompensationTable());
        public ICommand OpenCompensationTableCommand => new RelayCommand((p) => OnOpenCompensationTable());

        public ICommand NewChannelMarkerCommand => new RelayCommand((p) => NewChannelMarker());
        public ICommand OpenChannelMarkerCommand => new RelayCommand((p) => OnOpenChannelMarker());

        /// <summary>
        /// Each open command calls a static loader on the matching tab view model and passes this
        /// object. A failure becomes a warning message and is not rethrown.
        /// </summary>
        public ICommand OpenLogFileCommand => new RelayCommand((p) => OnOpenLogFile());
        public ICommand OpenTraceFileCommand => new RelayCommand((p) => OnOpenTraceFile());
        public ICommand OpenImageFileCommand => new RelayCommand((p) => OnOpenImageFile());
        public ICommand OpenScanFileCommand => new RelayCommand((p) => OnOpenScanFile());

        public ICommand HelpOpenHelpFileCommand => new RelayCommand((p) => OnHelpOpenHelpFile());
        public ICommand HelpQuickStartCommand => new RelayCommand((p) => OnHelpQuickStart());
        public ICommand HelpAboutCommand => new RelayCommand((p) => OnHelpAbout());

        public ICommand SetHomeFolderCommand => new RelayCommand((p) => OnSetHomeFolder());
        /// <summary>
        /// Lets the user pick several setup files and converts each one through
        /// FileUpgrader2702To2703; see OnFileUpgrade2702To2703Command.
        /// </summary>
        public ICommand FileUpgrade2702To2703Command => new RelayCommand((p) => OnFileUpgrade2702To2703Command());

        #endregion

        
        /// <summary>
        /// Mirrors the selected tab's ability to save. SelectedTab, AddTab and the tab's
        /// CanSaveChanged event write it; the Save and Save As commands read it. The setter raises
        /// a change notification even when the value is unchanged.
        /// </summary>
        private bool canSave = false;
        public bool CanSave
        {
            get
            {
                return canSave;
            }
            set{
                canSave = value;
                OnPropertyChanged("CanSave");
            }
        }
        
        /// <summary>
        /// Follows the selected tab's export ability. Tab_CanSaveChanged also writes it, so a
        /// validation change sets CanSave and CanExport to the same value.
        /// </summary>
        private bool canExport = false;
        public bool CanExport
        {
            get
            {
                return canExport;
            }
            set
            {
                canExport = value;
                OnPropertyChanged("CanExport");
            }
        }
      
        /// <summary>
        /// Follows the selected tab's print ability. Tab_CanPrintChanged combines the event's
        /// validity with the tab's own CanPrint.
        /// </summary>
        private bool canPrint = false;
        public bool CanPrint
        {
            get
            {
                return canPrint;
            }
            set
            {
                canPrint = value;
                OnPropertyChanged("CanPrint");
            }
        }

        #region Constructors
        /// <summary>
        /// Hooks the collection before anything is added, then picks the home folder. An empty
        /// stored setting falls back to a PSAman folder under the user's Documents; that fallback
        /// is not saved to the settings and the folder is not created here. When the setting asks
        /// for it, the quick start is shown during construction, before any tab exists.
        /// </summary>
        public MainWindowViewModel()
        {
            tabs = new ObservableCollection<ITabWindowViewModel>();
            tabs.CollectionChanged += Tabs_CollectionChanged;
            Tabs = tabs;

            if (UserSettings.Default.HomeFolder == "")
            {
                HomeFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PSAman");
            }
            else
            {
                HomeFolder = UserSettings.Default.HomeFolder;
            }

            if (UserSettings.Default.QuickStartShowOnStartUp)
            {
                QuickStartViewModel.ShowQuickStart(this);
            }
        }
        ~MainWindowViewModel()
        {
        }

        /// <summary>
        /// Keeps each tab's CloseRequested event wired only while the tab is in the collection.
        /// Only the first entry of NewItems or OldItems is handled, which matches the single-item
        /// Add and Remove calls this class makes. Other actions, such as Reset, are ignored.
        /// </summary>
        private void Tabs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        if (e.NewItems.Count > 0)
                        {
                            if (e.NewItems[0] != null)
                            {
                                ITabWindowViewModel item = (ITabWindowViewModel)e.NewItems[0];
                                item.CloseRequested += OnTabCloseRequested;
                            }
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        if (e.OldItems.Count > 0)
                        {
                            ITabWindowViewModel item = (ITabWindowViewModel)e.OldItems[0];
                            item.CloseRequested -= OnTabCloseRequested;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A tab asking to close goes through the same CloseTab path as the menu and window close,
        /// so the user still gets the save prompt. The result is dropped, so the tab stays open if
        /// the user cancels.
        /// </summary>
        private void OnTabCloseRequested(object sender, EventArgs e)
        {
            ITabWindowViewModel tab = (ITabWindowViewModel)sender;
            CloseTab(tab);
        }

        #endregion

        /// <summary>
        /// Root folder for the user's files. The setter neither notifies nor persists; only
        /// OnSetHomeFolder writes the value to the user settings.
        /// </summary>
        private string homeFolder;
        public string HomeFolder
        {
            get
            {
                return homeFolder;
            }
            set
            {
                homeFolder = value;
            }
        }

        public int SelectedTab
        {
            get
            {
                return selectedTab;
            }
            // Stores the index first, then copies the tab's flags only when the index is in range.
            // For example, with three tabs a value of 2 copies the last tab's flags, while 3 or -1
            // clears all three flags. The SelectedTab notification is raised after the flags are
            // updated.
            set
            {
                selectedTab = value;
                if ((selectedTab < Tabs.Count) & (selectedTab >= 0))
                {
                    ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
                    CanSave = tab.CanSave;
                    CanPrint = tab.CanPrint;
                    CanExport = tab.CanExport;
                }
                else
                {
                    CanSave = false;
                    CanPrint = false;
                    CanExport = false;
                }
                OnPropertyChanged("SelectedTab");
            }
        }
        
        /// <summary>
        /// Selects a tab by finding it in the collection. If the tab is not present it returns
        /// false and leaves the selection unchanged.
        /// </summary>
        public bool SelectTab(Tab tabToSelect)
        {
            if (Tabs?.Contains(tabToSelect) ?? false)
            {
                SelectedTab = Tabs.IndexOf(tabToSelect);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the first tab whose runtime type equals type exactly (a subclass does not match)
        /// and whose header equals header, then returns true. i counts positions in step with the
        /// loop, so it is the index handed to SelectedTab.
        /// </summary>
        public bool SelectTab(Type type, string header)
        {
            int i = 0;
            foreach (ITabWindowViewModel t in Tabs)
            {
                if ((t.GetType() == type) & (t.Header == header))
                {
                    SelectedTab = i;
                    return true;
                }

                i++;
            }

            return false;
        }

        /// <summary>
        /// Opens a print preview for the selected tab by adding a dialog view model to Dialogs;
        /// both cancel and a close request just close the preview. SelectedTab must index an
        /// existing tab here.
        /// </summary>
        public void PrintTab()
        {
            Dialogs.Add(new PrintPreviewDialogViewModel(true)
            {
                Tab = tabs[SelectedTab],
                Caption = Resources.PrintPreview,
                OnCancel = (sender) => sender.Close(),
                OnCloseRequest = (sender) => sender.Close()
            });
        }

        /// <summary>
        /// These CanExecute helpers only read the cached flags and never ask the tab. The flags
        /// therefore must be kept up to date by the SelectedTab setter, AddTab and the tab event
        /// handlers.
        /// </summary>
        public bool CanPrintFunc()
        {
            return CanPrint;
        }
        public bool CanSaveFunc()
        {
            return CanSave;
        }
        public bool CanSaveAsFunc()
        {
            return CanSave;
        }
        public bool CanExportFunc()
        {
            return CanExport;
        }

        /// <summary>
        /// Forwarded only when at least one tab exists. SelectedTab must then index an existing
        /// tab, because the array is indexed without a range check.
        /// </summary>
        public void MouseUp()
        {
            if (Tabs.Count > 0)
            {
                ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
                tab.MouseUp();
            }
        }
        public void MouseDown()
        {
            if (Tabs.Count > 0)
            {
                ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
                tab.MouseDown();
            }
        }

        /// <summary>
        /// Adds a non-null tab, selects it as the last entry and subscribes to its events; a null
        /// tab is ignored. Adding raises CollectionChanged, which hooks CloseRequested, so all four
        /// tab events are wired by the time this returns. The flags are read again from the same
        /// tab after the SelectedTab setter has already copied them.
        /// </summary>
        public void AddTab(ITabWindowViewModel tab)
        {
            if (tab != null)
            {
                Tabs.Add(tab);
                SelectedTab = Tabs.Count - 1;
                CanSave = tab.CanSave;
                CanPrint = tab.CanPrint;
                CanExport = tab.CanExport;
                // CloseTab removes these three subscriptions only when the tab actually closes.
                // Tab_AddNewTab lets a tab open another tab through this same method.
                tab.CanSaveChanged += Tab_CanSaveChanged;
                tab.CanPrintChanged += Tab_CanPrintChanged;
                tab.AddNewTab += Tab_AddNewTab;
            }
        }

        /// <summary>
        /// A tab's validation result drives both save and export. An invalid entry disables both
        /// commands, and a valid one enables both regardless of the tab's own CanExport.
        /// </summary>
        private void Tab_CanSaveChanged(object sender, ViewModelUIValidationEventArgs e)
        {
            CanSave = e.IsValid;
            CanExport = e.IsValid;
            OnPropertyChanged("CanSave");
        }

        private void Tab_CanPrintChanged(object sender, ViewModelUIValidationEventArgs e)
        {
            // A valid entry enables Print only on a tab that prints.
            CanPrint = e.IsValid && ((ITabWindowViewModel)sender).CanPrint;
            OnPropertyChanged("CanPrint");
        }
        private void Tab_AddNewTab(object sender, AddNewTabEventArgs e)
        {
            AddTab(e.NewTab);
        }

        /// <summary>
        /// Save As on the selected tab. The command has no use for the boolean result, so it is
        /// dropped.
        /// </summary>
        public void SaveAsFile()
        {
            ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
            SaveAsFile(tab);
        }
        
        /// <summary>
        /// Returns true only when the tab is valid, can save, and the user confirms a file name;
        /// whether SaveAs itself succeeds is not checked. An invalid tab gets an OK-only message
        /// naming its header and returns false. A valid tab that cannot save returns false with no
        /// message. CloseTab uses this result to decide whether a new tab may close.
        /// </summary>
        public bool SaveAsFile(ITabWindowViewModel tab)
        {
            if (tab.IsValid)
            {
                if (tab.CanSave)
                {
                    SaveFileDialogViewModel saveFileDialogVM = new SaveFileDialogViewModel()
                    {
                        Title = tab.SaveAsTitle,
                        Filter = tab.SaveFileFilterPattern,
                        CheckFileExists = true,
                    };
                    if (saveFileDialogVM.Show(Dialogs))
                    {
                        tab.SaveAs(saveFileDialogVM.FileName);
                        return true;
                    }
                }
            }
            else
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.MainWindowCloseTabCaption,
                    Message = string.Format(Resources.MainWindowCloseTabMessageInValid, tab.Header),
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);

            }
            return false;
        }
        
        /// <summary>
        /// Save on the selected tab. A tab that was never saved (New) first asks for a file name,
        /// starting in the tab's default folder, and cancelling leaves it unsaved. An existing tab
        /// is saved to its current file, and the result of Save is ignored. An invalid tab only
        /// gets the OK message.
        /// </summary>
        public void SaveFile()
        {
            ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
            if (tab.IsValid)
            {
                if (tab.CanSave)
                {
                    if (tab.New)
                    {
                        SaveFileDialogViewModel saveFileDialogVM = new SaveFileDialogViewModel()
                        {
                            Title = tab.SaveTitle,
                            Filter = tab.SaveFileFilterPattern,
                            CheckFileExists = true,
                            InitialDirectory = tab.DefaultFileFolder,
                        };
                        if (saveFileDialogVM.Show(Dialogs))
                            tab.SaveAs(saveFileDialogVM.FileName);
                    }
                    else
                    {
                        tab.Save();
                    }
                }
            }
            else
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.MainWindowCloseTabCaption,
                    Message = string.Format(Resources.MainWindowCloseTabMessageInValid, tab.Header),
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        
        /// <summary>
        /// Export offers a fixed XML and JSON filter whatever the tab's own save filter is, then
        /// passes the chosen file name to the tab's Export.
        /// </summary>
        public void ExportFile()
        {
            ITabWindowViewModel tab = Tabs.ToArray()[SelectedTab];
            if (tab.IsValid)
            {
                if (tab.CanExport)
                {
                    SaveFileDialogViewModel saveFileDialogVM = new SaveFileDialogViewModel()
                    {
                        Title = tab.SaveAsTitle,
                        Filter = "XML (*.xml)|*.xml|JSON (*.json)|*.json",
                        CheckFileExists = true,
                        InitialDirectory = tab.DefaultFileFolder,
                    };

                    if (saveFileDialogVM.Show(Dialogs))
                        tab.Export(saveFileDialogVM.FileName);
                }
            }
            else
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.MainWindowCloseTabCaption,
                    Message = string.Format(Resources.MainWindowCloseTabMessageInValid, tab.Header),
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        /// <summary>
        /// Shuts the application down only when every tab has closed. The CancelEventArgs exists
        /// only to satisfy CloseWindow, and its Cancel value is not read here.
        /// </summary>
        public void Exit()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (CloseWindow(e))
            {
                Application.Current.Shutdown();
            }
        }
  
        /// <summary>
        /// Closes tabs from last to first, so removing one never shifts the index of a tab still to
        /// be visited; with three tabs it tries index 2, then 1, then 0. The first tab that refuses
        /// stops the loop and sets e.Cancel, and the tabs already handled stay closed. A tab
        /// refuses when its save prompt is cancelled, when it is invalid, or when its CanClose is
        /// false. With no tabs it returns true at once.
        /// </summary>
        public bool CloseWindow(CancelEventArgs e)
        {
            if (Tabs.Count == 0)
                return true;

            for (int i = Tabs.Count - 1; i >= 0; i--)
            {
                if (!CloseTab(Tabs.ToArray()[i]))
                {
                    e.Cancel = true;
                    return false;
                }
                if (Tabs.Count == 0)
                    return true;
            }
            return true;
        }
        
        /// <summary>
        /// Decides whether one tab may close; if it may, closes it, unhooks its events and removes
        /// it from Tabs. An invalid tab is refused with an OK message. A valid tab whose CanClose
        /// is false returns false with no message. Only a tab that can save and is new or changed
        /// gets the Yes/No/Cancel prompt; any other tab closes straight away.
        /// </summary>
        private bool CloseTab(ITabWindowViewModel tab)
        {
            bool retVal = false;
            if (tab.IsValid)
            {
                if(tab.CanClose)
                {
                    retVal = false;
                    // prompt for save if tab can save and has changed
                    if ((tab.HasChanged || tab.New) && tab.CanSave)
                    {
                        MessageBoxResult result = new MessageBoxViewModel("", "")
                        {
                            Caption = Resources.MainWindowCloseTabCaption,
                            Message = string.Format(Resources.MainWindowCloseTabMessage, tab.Header),
                            Image = MessageBoxImage.Question,
                            Buttons = MessageBoxButton.YesNoCancel
                        }.Show(Dialogs);

                        // Yes saves first and closes only on success: a new tab needs a confirmed
                        // Save As dialog, and an existing tab needs Save to return true. No
                        // discards the changes and closes. Cancel or any other result returns
                        // false at once, so nothing is unhooked or removed.
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                if (tab.New)
                                {
                                    if (SaveAsFile(tab))
                                    {
                                        tab.Close();
                                        retVal = true;
                                    }
                                }
                                else
                                {
                                    if (tab.Save())
                                    {
                                        tab.Close();
                                        retVal = true;
                                    }
                                }
                                break;
                            case MessageBoxResult.No:
                                tab.Close();
                                retVal = true;
                                break;
                            default:
                                return false;
                        }
                    }
                    else
                    {
                        retVal = true;
                        tab.Close();
                    }

                    // Removing the tab raises CollectionChanged, which also drops the
                    // CloseRequested handler, so none of the four subscriptions remain afterwards.
                    if (retVal)
                    {
                        tab.CanSaveChanged -= Tab_CanSaveChanged;
                        tab.CanPrintChanged -= Tab_CanPrintChanged;
                        tab.AddNewTab -= Tab_AddNewTab;
                        Tabs.Remove(tab);
                    }
                }
            }
            else
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.MainWindowCloseTabCaption,
                    Message = string.Format(Resources.MainWindowCloseTabMessageInValid, tab.Header),
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
            
            return retVal;
        }

        public void OnHelpAbout()
        {
            AboutBoxViewModel.NewAboutBox(this);
        }

        /// <summary>
        /// Opens the manual PDF from the application's base directory with UseShellExecute, so the
        /// system's associated viewer handles it. If starting it throws, for example when the file
        /// is missing, the error is logged to the debug queue and the about box is shown instead.
        /// </summary>
        private void OnHelpOpenHelpFile()
        {
           
            try
            {
                String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Test Bridge WELRATIX Manual.pdf");

                var startInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.Application, "MainWindowViewModel", "OnHelpOpenHelpFile, Exception:" + e.Message);
                AboutBoxViewModel.NewAboutBox(this);
            }
           
        }

        /// <summary>
        /// A failure while showing the quick start is logged to the debug queue and falls back to
        /// the about box, the same handling as the help file.
        /// </summary>
        private void OnHelpQuickStart()
        {
            try
            {
                QuickStartViewModel.ShowQuickStart(this);
            }
            catch (Exception e)
            {
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.Application, "MainWindowViewModel", "OnHelpOpenHelpFile, Exception:" + e.Message);
                AboutBoxViewModel.NewAboutBox(this);
            }
        }

        /// <summary>
        /// Lets the user choose the home folder, starting from the folder GetFolderPath returns for
        /// this view model. On confirmation the choice is stored, saved to the user settings, and
        /// six subfolders are created beneath it; CreateDirectory does nothing for a folder that
        /// already exists. Any exception shows a warning. If the failure happens while creating the
        /// subfolders, the new home folder has already been stored and saved.
        /// </summary>
        public void OnSetHomeFolder()
        {
            try
            {
                string initDirectory = ViewModelBase.GetFolderPath(this, "");
                
                FolderBrowserViewModel folderBrowser = new FolderBrowserViewModel()
                {
                    Title = Resources.SelectHomeFolder,
                    Multiselect = false,
                    InitialDirectory = initDirectory,
                };
             
                if (folderBrowser.Show(Dialogs))
                {
                    HomeFolder = folderBrowser.FileName;
                    UserSettings.Default.HomeFolder = HomeFolder;
                    UserSettings.Default.Save();

                    Directory.CreateDirectory(Path.Combine(HomeFolder, "LOGS"));
                    Directory.CreateDirectory(Path.Combine(HomeFolder, "IMAGES"));
                    Directory.CreateDirectory(Path.Combine(HomeFolder, "TABLES"));
                    Directory.CreateDirectory(Path.Combine(HomeFolder, "SETUPS"));
                    Directory.CreateDirectory(Path.Combine(HomeFolder, "TRACES"));
                    Directory.CreateDirectory(Path.Combine(HomeFolder, "IMPORTS"));
                }
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.SetHomeFolderErrorCaption,
                    Message = Resources.SetHomeFolderErrorMessage,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        public void NewLiveImage()
        {
            LiveImageViewModel.NewLiveImage(this);
        }

        /// <summary>
        /// Compares exact runtime types, so only a LiveImageViewModel itself blocks a new live
        /// image; a subclass would not.
        /// </summary>
        private bool CanNewLiveImage()
        {
            foreach (ITabWindowViewModel t in Tabs)
            {
                if (typeof(LiveImageViewModel) == t.GetType())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception thrown by the loader becomes an invalid-file warning and is not rethrown.
        /// The dBµV opener below does the same with the other unit.
        /// </summary>
        public void OnOpenLimitPatterndBm()
        {
            try
            {
                LimitPatternViewModel.LimitPatternViewModelFromFile(LevelUnits.dBm, this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.LimitPatternInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        public void OnOpenLimitPatterndBuV()
        {
            try
            {
                LimitPatternViewModel.LimitPatternViewModelFromFile(LevelUnits.dBµV, this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.LimitPatternInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        /// <summary>
        /// Creation errors are reported with a warning rather than passed on. Every New and Open
        /// method that follows uses this pattern, each with its own caption and message.
        /// </summary>
        public void NewLimitPattern()
        {
            try
            {
                LimitPatternViewModel.NewLimitPatternViewModel(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.LimitPatternNewTitle,
                    Message = Resources.LimitPatternCreateError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        public void OnOpenCompensationTable()
        {
            try
            {
                CompensationTableViewModel.CompensationTableViewModelFromFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.CompensationTableInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        public void NewCompensationTable()
        {
            try
            {
                CompensationTableViewModel.NewCompensationTableViewModel(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.CompensationTableNewTitle,
                    Message = Resources.CompensationTableCreateError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        public void OnOpenChannelMarker()
        {
            try
            {
                ChannelMarkerViewModel.ChannelMarkerViewModelFromFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.ChannelMarkerInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        public void NewChannelMarker()
        {
            try
            {
                ChannelMarkerViewModel.NewChannelMarkerViewModel(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ChannelMarkerNewTitle,
                    Message = Resources.ChannelMarkerCreateError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        public void OnOpenLogFile()
        {
            try
            {
                LogFileLoaderViewModel.OpenLogFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.LogInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        /// <summary>
        /// The trace and scan openers are private but otherwise match the public ones; they are
        /// reached only through their commands.
        /// </summary>
        private void OnOpenTraceFile()
        {
            try
            {
                TraceViewModel.TraceViewModelFromFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.TraceInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        public void OnOpenImageFile()
        {
            try
            {
                ImageViewModel.ImageViewModelFromFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.ImageInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        private void OnOpenScanFile()
        {
            try
            {
                ScanViewModel.ScanViewModelFromFile(this);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.OpenFile,
                    Message = Resources.ScanInvalidFile,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }

        /// <summary>
        /// Lets the user select several setup files, runs the bulk upgrade and shows its summary in
        /// an information box. Cancelling the picker does nothing. An exception outside the
        /// per-file loop, such as one from the dialog, shows the upgrade error warning instead.
        /// </summary>
        private void OnFileUpgrade2702To2703Command()
        {
            try
            {
                OpenFileDialogViewModel openFileDialog = new OpenFileDialogViewModel()
                {
                    Title = "Select Files to upgrade ...",
                    FileName = "",
                    Filter = "WELRATIX Setup Files (*.set)|*.set",
                    Multiselect = true,
                };

                if (openFileDialog.Show(Dialogs))
                {
                    string[] paths = openFileDialog.FileNames;
                    string status = Upgrade2702To2703Files(paths);

                    new MessageBoxViewModel(status, "Upgrade Finished")
                    {
                        Image = MessageBoxImage.Information
                    }.Show(Dialogs);
                }
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.FileUpgrade,
                    Message = Resources.FileUpgradeError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
            }
        }
        
        /// <summary>
        /// Upgrades each path in turn. A failure on one file is caught and recorded, so the
        /// remaining files still run. The result starts with the success count, then one line per
        /// failure. With three files where the second fails it reads "Upgraded 2 files." followed
        /// by "File &lt;path&gt; failed to upgrade.". An empty array gives only "Upgraded 0
        /// files.".
        /// </summary>
        public string Upgrade2702To2703Files(string[] files)
        {
            int ct = 0;
            string status = "";
            foreach (string f in files)
            {
                try
                {
                    FileUpgrader2702To2703.UpgradeFile(f);
                    ct++;
                }
                catch
                {
                    status += "File " + f + " failed to upgrade.\r\n";
                }
            }

            return $"Upgraded {ct} files.\r\n" + status;
        }

        #region Dialogs

        /// <summary>
        /// The one collection that every Show(Dialogs) call in this class and PrintTab add dialog
        /// view models to. It is created with the object and never replaced.
        /// </summary>
        private readonly ObservableCollection<MvvmDialogs.ViewModels.IDialogViewModel> _Dialogs = new ObservableCollection<MvvmDialogs.ViewModels.IDialogViewModel>();

        public ObservableCollection<MvvmDialogs.ViewModels.IDialogViewModel> Dialogs
        {
            get { return _Dialogs; }
        }

        public RelayCommand CloseAllCommand
        {
            get
            {
                return new RelayCommand(p => OnCloseAll());
            }
        }

        /// <summary>
        /// Clears the collection in one step, which removes every dialog view model that is open
        /// through it, including message boxes and the print preview.
        /// </summary>
        public void OnCloseAll()
        {
            Dialogs.Clear();
        }

        #endregion
    }
}
