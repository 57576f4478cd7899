using SoldaNex.Models;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// View model for a screen-image log tab: shows the instrument's screen image from the log,
    /// prints it and saves it as a BMP file.
    /// </summary>
    public class LogFileScreenViewModel : Tab
    {
        private LogFileScreen logFile;
        private BitmapImage image;
        private bool isValid;
        private bool canSave = true;

        public LogFileScreenViewModel(LogFileScreen logFile, MainWindowViewModel mainVM) : base(mainVM)
        {
            LogFile = logFile;
            Name = Path.GetFileNameWithoutExtension(logFile.Header.Filename);
            isValid = true;
        }

        ~LogFileScreenViewModel()
        {
            image = null;
            logFile = null;
        }

        public ICommand SaveFileCommand => new RelayCommand(p => { SaveImage(); });

        /// <summary>
        /// The parameter must be the FlowDocument to print.
        /// </summary>
        public ICommand PrintCommand => new RelayCommand(p => { Print((FlowDocument)p); });

        public override string Header => string.Format("{0} {1}", Properties.Resources.LogScreenImageTitle, Name);

        public override string ToolTip
        {
            get
            {
                // While a validation error is visible, the tooltip shows it in place of the file
                // path.
                if (ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage;
                }
                return logFile.Header.Filename;
            }
        }

        public LogFileScreen LogFile
        {
            get { return logFile; }
            set
            {
                logFile = value;
                OnPropertyChanged("LogFile");
            }
        }

        /// <summary>
        /// The log's screen image, decoded on first use. The tab is built on the loader's worker
        /// thread, so the image is frozen to be usable from the UI thread.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                if (image == null)
                {
                    BitmapImage bitmap = new BitmapImage();
                    using (MemoryStream stream = new MemoryStream(logFile.ImageData))
                    {
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                    }
                    bitmap.Freeze();
                    image = bitmap;
                }
                return image;
            }
        }

        /// <summary>
        /// Returns true when either flag is set, so assigning false does not disable saving while
        /// IsValid is true.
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
        public override string SaveTitle => "";
        public override string SaveAsTitle => Properties.Resources.LogScreenSaveAsTitle;
        public override string SaveFileFilterPattern => string.Format("{0} (*.bmp)|*.bmp", Properties.Resources.LogScreenSaveFileName);
        public override string SaveFileDefaultName => Properties.Resources.LogScreenSaveDefaultFileName;

        /// <summary>
        /// Saved images go to the images folder, like those of an image tab.
        /// </summary>
        public override string DefaultFileFolder => GetFolderPath(mainVM, ImageViewModel.FolderName);
        public override bool New => false;
        public override bool HasChanged => logFile.Changed();

        /// <summary>
        /// A fresh document is built on every read, so each caller gets its own element tree.
        /// </summary>
        public override FlowDocument DocumentView => GetPrintDoc();
        public override bool CanPrint => true;

        /// <summary>
        /// Prints straight to the default printer with default settings.
        /// </summary>
        public override void Print(FlowDocument pageVisual)
        {
            IDocumentPaginatorSource dps = pageVisual;
            PrintDialog pd = new();
            pd.PrintDocument(dps.DocumentPaginator, "");
        }

        public FlowDocument GetPrintDoc()
        {
            FlowDocument doc = Tab.CreateDocument(Properties.Resources.LogScreenPrintoutTitle);
            Section sec = new();
            doc.Blocks.Add(sec);
            Image img = new()
            {
                Source = Image
            };
            // A BlockUIContainer is needed because an Image is a UI element, not flow content.
            sec.Blocks.Add(new BlockUIContainer(img));
            return doc;
        }

        /// <summary>
        /// Saving goes only through SaveAs.
        /// </summary>
        public override bool Save()
        {
            return false;
        }

        /// <summary>
        /// Writes the image as the BMP it is in the log. A failure shows a warning and returns
        /// false.
        /// </summary>
        public override bool SaveAs(string filename)
        {
            try
            {
                File.WriteAllBytes(filename, logFile.ImageData);
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorSave,
                    Message = Properties.Resources.LogFileSaveError,
                    Image = System.Windows.MessageBoxImage.Warning,
                    Buttons = System.Windows.MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
            return true;
        }

        private void SaveImage()
        {
            SaveFileDialogViewModel saveFileDialog = new()
            {
                Title = SaveAsTitle,
                Filter = SaveFileFilterPattern
            };
            if (saveFileDialog.Show(Dialogs))
            {
                SaveAs(saveFileDialog.FileName);
            }
        }

        public override void MouseUp()
        { }

        public override void MouseDown()
        { }
    }
}
