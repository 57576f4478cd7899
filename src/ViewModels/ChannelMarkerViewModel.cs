/*
 * Tab view model for editing a channel marker table. It wraps a ChannelMarker model, loaded from
 * file text or created from a start and stop frequency and a point count, and mirrors the model's
 * points as MarkerPointViewModel rows. Static entry points show the new-file dialog or an
 * open-file dialog and add the resulting tab to the main window; a load failure shows a warning
 * box and yields no tab. The row commands copy, paste, delete and insert rows, and they change
 * Points and channelMarker.DataPoints at the same index so the two lists stay aligned. Save,
 * SaveAs and Export hand off to the model and report failures in a message box.
 */
using SoldaNex.Models;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace SoldaNex.ViewModels
{
    public class ChannelMarkerViewModel : Tab
    {
        /// <summary>
        /// The edited model; its DataPoints list must stay in the same order as Points, since row
        /// edits index both lists with SelectedRow.
        /// </summary>
        private ChannelMarker channelMarker;
        private double levelShift;
        private bool canSave;
        private bool isValid;
        private ObservableCollection<MarkerPointViewModel> points;
        /// <summary>
        /// Clone of a row made by OnCopyRow; pasting reads only its Frequency, and while it is
        /// null, paste is unavailable.
        /// </summary>
        private MarkerPointViewModel copiedRow;
        /// <summary>
        /// Index into Points; it starts at 0 and can become -1 after the last row is deleted, which
        /// the Can* checks treat as "no row".
        /// </summary>
        private int selectedRow;

        /// <summary>
        /// Builds the tab from file text; the import flag goes straight to
        /// ChannelMarker.LoadFromString. CollectionChanged is hooked before rows are added, so
        /// every loaded row gets its PropertyChanged handler. The tab name is the file name without
        /// extension: "/data/$band.csv" gives "$band".
        /// </summary>
        public ChannelMarkerViewModel(string filename, string fileString, MainWindowViewModel mainVM, bool import)
            : base(mainVM)
        {
            channelMarker = ChannelMarker.LoadFromString(fileString, filename, import);
            Points = new ObservableCollection<MarkerPointViewModel>();
            Points.CollectionChanged += Points_CollectionChanged;
            foreach (MarkerPoint p in channelMarker.DataPoints)
            {
                Points.Add(new MarkerPointViewModel(p));
            }
            Name = Path.GetFileNameWithoutExtension(filename);
            isValid = true;
        }

        /// <summary>
        /// Creates a fresh marker from a frequency range and point count; isNew passes through to
        /// the model and later comes back out via the New property.
        /// </summary>
        public ChannelMarkerViewModel(
            string name,
            double startFrequency,
            double stopFrequency,
            Hertz frequencyUnits,
            int points,
            bool isNew,
            MainWindowViewModel mainVM)
            : base(mainVM)
        {
            channelMarker =
                new ChannelMarker(
                    name, startFrequency, stopFrequency, frequencyUnits, points, isNew);
            Points = new ObservableCollection<MarkerPointViewModel>();
            Points.CollectionChanged += Points_CollectionChanged;
            foreach (MarkerPoint p in channelMarker.DataPoints)
            {
                Points.Add(new MarkerPointViewModel(p));
            }
            Name = name;
            isValid = true;
        }

        ~ChannelMarkerViewModel()
        {
            channelMarker = null;
            points = null;
            copiedRow = null;
        }

        /// <summary>
        /// OK builds the tab from the dialog's name, frequency range, units and point count, marked
        /// as new, closes the dialog and then adds the tab. Cancel, import and window-close each
        /// just close the dialog.
        /// </summary>
        public static void NewChannelMarkerViewModel(MainWindowViewModel mainVM)
        {
            NewFileDialogViewModel viewModel = new NewFileDialogViewModel(true, FileType.ChannelMarkers, mainVM)
            {
                Title = Properties.Resources.ChannelMarkerNewTitle,
                OnOk = (NewFileDialogViewModel sender) =>
                {
                    ChannelMarkerViewModel channelMarkerViewModel =
                        new ChannelMarkerViewModel(
                            sender.Name,
                            sender.StartFrequency,
                            sender.StopFrequency,
                            sender.FrequencyUnits,
                            sender.Points,
                            true,
                            mainVM);
                    sender.Close();
                    mainVM.AddTab(channelMarkerViewModel);
                },
                OnCancel = (NewFileDialogViewModel sender) =>
                {
                    sender.Close();
                },
                OnImport = (NewFileDialogViewModel sender) =>
                {
                    sender.Close();
                },
                OnCloseRequest = (NewFileDialogViewModel sender) =>
                {
                    sender.Close();
                },
            };

            viewModel.Show();
        }

        /// <summary>
        /// The dialog opens in the "TABLES" folder and uses the same "$*.csv" filter as saving. A
        /// tab is added only when loading returned a view model; on failure, the loader has already
        /// shown the warning.
        /// </summary>
        public static void ChannelMarkerViewModelFromFile(MainWindowViewModel mainVM)
        {
            string folderPath = GetFolderPath(mainVM, FolderName);
            OpenFileDialogViewModel viewModel = new OpenFileDialogViewModel()
            {
                Title = Properties.Resources.ChannelMarkerOpenFileHeading,
                Filter = BuildSaveFileFilterPattern,
                Multiselect = false,
                InitialDirectory = folderPath,
            };

            if (viewModel.Show(mainVM.Dialogs))
            {
                ChannelMarkerViewModel channelMarkerViewModel = ChannelMarkerViewModelFromFile(
                    viewModel.FileName, mainVM);
                if (channelMarkerViewModel != null)
                {
                    mainVM.AddTab(channelMarkerViewModel);
                }
            }
        }

        /// <summary>
        /// Reads the whole file, then parses it through the constructor with import false. Any
        /// exception from reading or parsing becomes a warning box carrying the exception's
        /// message, and the method returns null.
        /// </summary>
        public static ChannelMarkerViewModel ChannelMarkerViewModelFromFile(
            string filename, MainWindowViewModel mainVM)
        {
            try
            {
                string fileString = File.ReadAllText(filename);
                return new ChannelMarkerViewModel(filename, fileString, mainVM, false);
            }
            catch (Exception e)
            {
                MessageBoxViewModel messageBoxViewModel = new MessageBoxViewModel()
                {
                    Caption = Properties.Resources.ChannelMarkerOpenCaption,
                    Message = e.Message,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                messageBoxViewModel.Show(mainVM.Dialogs);
            }

            return null;
        }

        /// <summary>
        /// Same flow as ChannelMarkerViewModelFromFile, but with import true and the import caption
        /// on the warning box.
        /// </summary>
        public static ChannelMarkerViewModel ChannelMarkerViewModelImportFromFile(
            string filename, MainWindowViewModel mainVM)
        {
            try
            {
                string fileString = File.ReadAllText(filename);
                return new ChannelMarkerViewModel(filename, fileString, mainVM, true);
            }
            catch (Exception e)
            {
                MessageBoxViewModel messageBoxViewModel = new MessageBoxViewModel()
                {
                    Caption = Properties.Resources.ChannelMarkerImportCaption,
                    Message = e.Message,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                messageBoxViewModel.Show(mainVM.Dialogs);
            }

            return null;
        }

        /// <summary>
        /// Keeps the row subscriptions balanced: rows added to Points get ViewModel_PropertyChanged
        /// and removed rows lose it, so a deleted row no longer reports changes to this tab.
        /// </summary>
        void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    ((MarkerPointViewModel)item).PropertyChanged += ViewModel_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    ((MarkerPointViewModel)item).PropertyChanged -= ViewModel_PropertyChanged;
                }
            }
        }

        #region Commands

        /// <summary>
        /// Each read returns a new command whose enabled state comes from CanCopyRow; the other row
        /// commands follow the same pattern with their own Can* property.
        /// </summary>
        public RelayCommand CopyRowCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        OnCopyRow(),
                    p =>
                        CanCopyRow);
            }
        }

        public RelayCommand PasteRowCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        OnPasteRow(),
                    p =>
                        CanPasteRow);
            }
        }

        public RelayCommand DeleteRowCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        OnDeleteRow(),
                    p =>
                        CanDeleteRow);
            }
        }
        
        public RelayCommand InsertBeforeRowCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        OnInsertBeforeRow(),
                    p =>
                        CanInsertBeforeRow);
            }
        }

        public RelayCommand InsertAfterRowCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                        OnInsertAfterRow(),
                    p =>
                        CanInsertAfterRow);
            }
        }
        #endregion

        #region Properties

        #region Validation

        /// <summary>
        /// Returns no error for any column; errors are gathered per row through GetIsValid instead.
        /// </summary>
        public override string this[string columnName] => "";

        public override bool CanExport => true;

        public override FlowDocument DocumentView => null;

        public override bool CanPrint => false;

        public ChannelMarker ChannelMarker => channelMarker;

        /// <summary>
        /// Only stored and returned here; no code in this class reads it.
        /// </summary>
        public double LevelShift
        {
            get { return levelShift; }
            set { levelShift = value; }
        }

        /// <summary>
        /// Reads true when either the stored flag or IsValid is true, so setting CanSave to false
        /// does not disable saving while the marker is valid.
        /// </summary>
        public override bool CanSave
        {
            get { return canSave || IsValid; }
            set
            {
                canSave = value;
                OnPropertyChanged("CanSave");
            }
        }

        public override bool IsValid
        {
            get { return isValid; }
            set 
            { 
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        public override bool CanClose => true;

        /// <summary>
        /// Appends the start frequency's units in parentheses to the resource heading, so the
        /// frequency column shows the unit chosen when the table was created.
        /// </summary>
        public string FrequencyColumnHeading
        {
            get
            {
                return string.Format("{0} ({1})", Properties.Resources.ChannelMarkerFrequencyColumnHeading,
                    this.channelMarker.StartFrequency.Units);
            }
        }

        public ObservableCollection<MarkerPointViewModel> Points
        {
            get { return points; }
            set
            {
                points = value;
                OnPropertyChanged("CanSave");
            }
        }

        public override string Header
        {
            get
            {
                return string.Format("{0} {1}", Properties.Resources.ChannelMarkerHeader, Name);
            }
        }

        /// <summary>
        /// While validation errors are on show, the tab's tooltip lists them; otherwise it shows
        /// the model's file name.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if (ValidationErrorMessageVisible)
                    return ValidationErrorMessage;
                else
                    return channelMarker.Filename;
            }
        }

        /// <summary>
        /// Change tracking lives in the model; this only asks it.
        /// </summary>
        public override bool HasChanged => channelMarker.Changed();

        public override string SaveTitle => Properties.Resources.ChannelMarkerSaveTitle;

        public override string SaveAsTitle => Properties.Resources.ChannelMarkerSaveAsTitle;

        public override string SaveFileFilterPattern => BuildSaveFileFilterPattern;

        /// <summary>
        /// The display text and the filter both use "$*.csv", so the dialogs list only CSV files
        /// whose names start with "$", which matches the prefix SaveAs adds.
        /// </summary>
        public static string BuildSaveFileFilterPattern =>
            string.Format("{0} ($*.csv)|$*.csv", Properties.Resources.ChannelMarkerSaveFileName);

        public override string SaveFileDefaultName => Properties.Resources.ChannelMarkerSaveDefaultFileName;

        public override string DefaultFileFolder => BuildDefaultFileFolder;

        /// <summary>
        /// Resolves the same "TABLES" folder the open dialog starts in, through the main window
        /// view model.
        /// </summary>
        public string BuildDefaultFileFolder
        {
            get
            {
                return GetFolderPath(mainVM, FolderName);
            }
        }

        public static string FolderName => "TABLES";

        public override bool New => channelMarker.New;
        #endregion Validation

        #region Commands
        /// <summary>
        /// True only for an index inside Points; -1 after the last row is deleted, or any stale
        /// index, disables copying.
        /// </summary>
        public bool CanCopyRow
        {
            get
            {
                return SelectedRow >= 0 && SelectedRow < Points.Count;
            }
        }

        /// <summary>
        /// Needs both a copied row and a selected row inside Points.
        /// </summary>
        public bool CanPasteRow
        {
            get
            {
                return (this.copiedRow != null &&
                    SelectedRow >= 0 && SelectedRow < Points.Count);
            }
        }

        /// <summary>
        /// Same range check as copy; deleting down to zero rows is allowed.
        /// </summary>
        public bool CanDeleteRow
        {
            get
            {
                return SelectedRow >= 0 && SelectedRow < Points.Count;
            }
        }

        /// <summary>
        /// The first row is excluded because the new row's frequency is the midpoint with the row
        /// before it. The table must also be below Limits.MaxPoints, since the insert adds one row.
        /// </summary>
        public bool CanInsertBeforeRow
        {
            get
            {
                return (SelectedRow > 0 
                    && Points.Count > 1
                    && Points.Count < channelMarker.Limits.MaxPoints);
            }
        }

        /// <summary>
        /// Insertion adds one row, so the count must be below MaxPoints beforehand, the same limit
        /// that applies to inserting before.
        /// </summary>
        public bool CanInsertAfterRow
        {
            get
            {
                // Needs a selected row and a row below it, so the last row is excluded.
                return (SelectedRow >= 0 && SelectedRow < (Points.Count - 1)
                    && Points.Count > 1
                    && Points.Count < channelMarker.Limits.MaxPoints);
            }
        }

        /// <summary>
        /// No range check is made here. Each change re-raises can-execute on all five row commands
        /// so their buttons reflect the new selection.
        /// </summary>
        public override int SelectedRow
        {
            get
            {
                return selectedRow;
            }
            set
            {
                selectedRow = value;

                InsertBeforeRowCommand.RaiseCanExecuteChanged();
                InsertAfterRowCommand.RaiseCanExecuteChanged();
                CopyRowCommand.RaiseCanExecuteChanged();
                PasteRowCommand.RaiseCanExecuteChanged();
                DeleteRowCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion Commands

        #endregion Properties

        #region Methods
        /// <summary>
        /// Collects the row errors and joins them with CRLF, then trims the result; errors "A" and
        /// "B" give "A\r\nB". gettingIsValid is true only while this runs and is cleared in finally
        /// even on failure. A thrown exception is swallowed, which leaves ValidationErrorMessage as
        /// it was.
        /// </summary>
        public override void GetIsValid()
        {
            gettingIsValid = true;
            try
            {
                List<string> ErrorMessages = new List<string>();
                GetIsValid(ref ErrorMessages, "");
                string message = "";
                foreach (string s in ErrorMessages)
                {
                    message += s + "\r\n";
                }
                ValidationErrorMessage = message.Trim();
            }
            catch
            { }
            finally
            {
                gettingIsValid = false;
            }
        }

        /// <summary>
        /// Extends the path with the marker resource text and "&gt;", then gives each row a 1-based
        /// index segment; for the third row the path ends in the Index text followed by "(3)&gt;".
        /// The &amp;= operator still calls GetIsValid on every row after a failure, so all row
        /// errors are collected.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool result = true;
            path += Properties.Resources.ChannelMarker + ">";

            int i = 1;
            foreach (MarkerPointViewModel p in Points)
            {
                result &= p.GetIsValid(ref ErrorMessages,
                    path + $"{Properties.Resources.Index}({i})" + ">");
                i++;
            }

            return result;
        }

        /// <summary>
        /// Any exception from the model's export is replaced by a fixed resource message in a
        /// warning box, and the method returns false.
        /// </summary>
        public override bool Export(string filename)
        {
            try
            {
                channelMarker.Export(filename);
                return true;
            }
            catch
            {
                MessageBoxViewModel messageBoxViewModel = new MessageBoxViewModel()
                {
                    Caption = Properties.Resources.ErrorExport,
                    Message = Properties.Resources.ChannelMarkersExportError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                messageBoxViewModel.Show(Dialogs);
            }

            return false;
        }

        /// <summary>
        /// Rechecks CanCopyRow because the method is public. The clone keeps later edits to the
        /// source row out of the copy, and paste is re-evaluated now that copiedRow may have
        /// changed from null.
        /// </summary>
        public void OnCopyRow()
        {
            if (CanCopyRow)
            {
                copiedRow = this.Points[SelectedRow].Clone();
                PasteRowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Only the frequency is pasted; every other value of the copied row is ignored.
        /// </summary>
        public void OnPasteRow()
        {
            if (CanPasteRow)
            {
                // The copied frequency is set on the selected row, so the marker's own point
                // changes with it.
                this.Points[SelectedRow].Frequency = copiedRow.Frequency;
            }
        }

        /// <summary>
        /// Removes the same index from Points and from the model so the two lists stay aligned. The
        /// selection then moves to a row that still exists. With 5 rows, deleting index 4 leaves 4
        /// rows and selects 3, while deleting index 1 keeps 1, now the next row. Deleting the only
        /// row selects -1, which disables every row command.
        /// </summary>
        public void OnDeleteRow()
        {
            if (CanDeleteRow)
            {
                int i = SelectedRow;
                this.Points.RemoveAt(i);
                channelMarker.DataPoints.RemoveAt(i);
                // Reset selected row
                if (i >= Points.Count)
                {
                    SelectedRow = Points.Count - 1;
                }
                else
                {
                    SelectedRow = i;
                }
            }
        }

        /// <summary>
        /// Clones the selected row, marks its frequency as not fixed, and sets it to the mean of
        /// the previous and selected rows; 100 and 200 give 150. It is inserted at SelectedRow in
        /// both lists, so it sits between them, and SelectedRow, which is unchanged, now points at
        /// the new row.
        /// </summary>
        public void OnInsertBeforeRow()
        {
            if (CanInsertBeforeRow)
            {
                MarkerPointViewModel point = Points[SelectedRow];
                MarkerPointViewModel newPoint = point.Clone();
                MarkerPointViewModel previousPoint = Points[SelectedRow - 1];
                newPoint.FrequencyIsFixed = false;
                newPoint.FrequencyValue = ((previousPoint.FrequencyValue + point.FrequencyValue) / 2);
                Points.Insert(SelectedRow, newPoint);
                this.channelMarker.DataPoints.Insert(SelectedRow, newPoint.Point);
            }
        }

        /// <summary>
        /// Like insert-before, but it averages the selected row with the next one and inserts at
        /// SelectedRow + 1; 200 and 300 give 250. The selection stays on the original row.
        /// </summary>
        public void OnInsertAfterRow()
        {
            if (CanInsertAfterRow)
            {
                MarkerPointViewModel point = Points[SelectedRow];
                MarkerPointViewModel newPoint = point.Clone();
                MarkerPointViewModel nextPoint = Points[SelectedRow + 1];
                newPoint.FrequencyIsFixed = false;
                newPoint.FrequencyValue = ((nextPoint.FrequencyValue + point.FrequencyValue) / 2);
                Points.Insert(SelectedRow + 1, newPoint);
                this.channelMarker.DataPoints.Insert(SelectedRow + 1, newPoint.Point);
            }
        }
        
        /// <summary>
        /// Saves to the model's current file; any exception shows the save-error box and returns
        /// false.
        /// </summary>
        public override bool Save()
        {
            try
            {
                channelMarker.Save();
                return true;
            }
            catch
            {
                MessageBoxViewModel messageBoxViewModel = new MessageBoxViewModel()
                {
                    Caption = Properties.Resources.ErrorSave,
                    Message = Properties.Resources.ChannelMarkerSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                messageBoxViewModel.Show(Dialogs);
            }

            return false;
        }

        /// <summary>
        /// Adds a "$" prefix to the file name unless it already has one, so "/data/band.csv" is
        /// saved as "/data/$band.csv" and the file matches the "$*.csv" filter. Name and Header are
        /// updated only after the model saves, so a failed save leaves the tab title unchanged.
        /// </summary>
        public override bool SaveAs(string filename)
        {
            try
            {
                string name = Path.GetFileNameWithoutExtension(filename);
                if (!name.StartsWith('$'))
                {
                    // Only the file name gets the prefix; the folder is kept as it is.
                    filename = Path.Combine(Path.GetDirectoryName(filename), "$" + Path.GetFileName(filename));
                }
                channelMarker.SaveAs(filename);

                Name = Path.GetFileNameWithoutExtension(filename);
                OnPropertyChanged("Header");
                return true;
            }
            catch
            {
                MessageBoxViewModel messageBoxViewModel = new MessageBoxViewModel()
                {
                    Caption = Properties.Resources.ErrorSave,
                    Message = Properties.Resources.ChannelMarkerSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                messageBoxViewModel.Show(Dialogs);
            }

            return false;
        }

        /// <summary>
        /// This tab takes no action on mouse up or mouse down; both overrides are empty.
        /// </summary>
        public override void MouseUp()
        {
        }

        public override void MouseDown()
        {
        }
        #endregion Methods
    }
}
