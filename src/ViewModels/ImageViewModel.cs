/*
 * Shows a loaded ImageFile as a main-window tab. The static ImageViewModelFromFile opens a file
 * dialog through mainVM.Dialogs, builds the view model and adds it as a tab, and reports load
 * errors in a message box. The tab exposes the bitmap and builds a printable FlowDocument with a
 * title and the image. Save returns false, and saving goes through SaveImage and SaveAs, which
 * encode the image as BMP. HasChanged is delegated to the ImageFile.
 */
using SoldaNex.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System;

namespace SoldaNex.ViewModels
{
    /***** class ImageViewModel : Tab *****/
    public class ImageViewModel : Tab
    {
        private ImageFile imageFile;
        private bool isValid;
        /// <summary>
        /// Starts true, so CanSave (canSave || IsValid) is true unless both flags are false.
        /// </summary>
        private bool canSave = true;
        /// <summary>
        /// The ImageFile property is used rather than the field, so a change notification is
        /// raised. Name drops folder and extension: "C:\data\board.bmp" gives "board".
        /// </summary>
        public ImageViewModel(ImageFile imageFile, MainWindowViewModel mainVM) : base(mainVM)
        {
            ImageFile = imageFile;
            Name = Path.GetFileNameWithoutExtension(imageFile.Filename);
            isValid = true;
        }
        /***** destructor *****/
        ~ImageViewModel()
        {
            // Only clears the reference and has no other effect.
            imageFile = null;
        }
        /***** ImageViewModelFromFile *****/
        public static void ImageViewModelFromFile(MainWindowViewModel mainVM)
        {
            // The starting folder comes from GetFolderPath for the "IMAGES" folder name, the same
            // one that DefaultFileFolder uses.
            string initialDirectory = GetFolderPath(mainVM, FolderName);
            // The open dialog uses the same filter as saving, so it offers only *.bmp files.
            OpenFileDialogViewModel fileDialog = new OpenFileDialogViewModel
            {
                Title = Properties.Resources.TraceOpenFileHeading,
                Filter = BuildSaveFileFilterPattern,
                Multiselect = false,
                InitialDirectory = initialDirectory
            };
            // The tab is created only when Show returns true, and FileName is read after that.
            if (fileDialog.Show(mainVM.Dialogs))
            {
                ImageViewModel imageVM = ImageViewModelFromFile(fileDialog.FileName, mainVM);
                mainVM.AddTab(imageVM);
            }
        }
        /***** ImageViewModelFromFile *****/
        public static ImageViewModel ImageViewModelFromFile(string filename, MainWindowViewModel? mainVM)
        {
            // Any exception from loading the ImageFile or from building the view model lands in
            // the catch below.
            try
            {
                return new ImageViewModel(new ImageFile(filename), mainVM);
            }
            catch (Exception e)
            {
                // The constructor gets empty strings, and the initializer then sets every field.
                // For example, the message is the resource text, then ": ", then the exception's
                // message.
                MessageBoxViewModel messageBox = new("", "")
                {
                    Caption = Properties.Resources.ImageFileOpen,
                    Message = Properties.Resources.ErrorOpeningFile + ": " + e.Message,
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                };
                messageBox.Show(mainVM.Dialogs);
            }
            // Reached only after a failure; null is returned once the message box has been shown.
            return null;
        }
        /***** SaveFileCommand *****/
        public ICommand SaveFileCommand => new RelayCommand(p => { SaveImage(); });
        /***** PrintCommand *****/
        public ICommand PrintCommand => new RelayCommand(p => { Print((FlowDocument)p); });
        /***** Header *****/
        public override string Header
        {
            get
            {
                // Prefixes the resource label to Name. For example, the label "Image" and Name
                // "board" give "Image board".
                return string.Format("{0} {1}", Properties.Resources.ImageHeader, Name);
            }
        }
        /***** ToolTip *****/
        public override string ToolTip
        {
            get
            {
                // A visible validation error takes priority; otherwise the tooltip shows the full
                // file path, not just the Name.
                if (ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage;
                }
                return imageFile.Filename;
            }
        }
        /***** ImageFile *****/
        public ImageFile ImageFile
        {
            get { return imageFile; }
            set
            {
                imageFile = value;
                OnPropertyChanged("ImageFile");
            }
        }
        /***** Image *****/
        public BitmapImage Image
        {
            get
            {
                // The bitmap is read from the current ImageFile on each get, with no copy held
                // here.
                return ImageFile.Image;
            }
        }
        /***** CanSave *****/
        public override bool CanSave
        {
            get
            {
                // Setting CanSave to false does not disable saving while IsValid is true. With
                // canSave false and IsValid true, the getter still returns true.
                return canSave || IsValid;
            }
            set
            {
                canSave = value;
                OnPropertyChanged("CanSave");
            }
        }
        /***** IsValid *****/
        public override bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
        /***** CanClose *****/
        public override bool CanClose
        {
            get
            {
                // Constant true, so closing the tab never depends on HasChanged.
                return true;
            }
        }
        /***** SaveTitle *****/
        public override string SaveTitle
        {
            get
            {
                return "";
            }
        }
        /***** SaveAsTitle *****/
        public override string SaveAsTitle
        {
            get
            {
                return Properties.Resources.ImageSaveAsTitle;
            }
        }
        /***** SaveFileFilterPattern *****/
        public override string SaveFileFilterPattern
        {
            get
            {
                // Shares its text with the open dialog in ImageViewModelFromFile.
                return BuildSaveFileFilterPattern;
            }
        }
        /***** BuildSaveFileFilterPattern *****/
        public static string BuildSaveFileFilterPattern
        {
            get
            {
                // The text before "|" is the label the dialog shows, and the text after it is the
                // wildcard. For example, the label "Bitmap" gives "Bitmap (*.bmp)|*.bmp".
                return string.Format("{0} (*.bmp)|*.bmp", Properties.Resources.ImageSaveFileName);
            }
        }
        /***** SaveFileDefaultName *****/
        public override string SaveFileDefaultName
        {
            get
            {
                return Properties.Resources.ImageSaveDefaultFileName;
            }
        }
        /***** DefaultFileFolder *****/
        public override string DefaultFileFolder
        {
            get
            {
                return BuildDefaultFileFolder;
            }
        }
        /***** BuildDefaultFileFolder *****/
        public string BuildDefaultFileFolder
        {
            get
            {
                // mainVM here is the one held by the Tab base, passed in through the constructor.
                return GetFolderPath(mainVM, FolderName);
            }
        }
        /***** FolderName *****/
        public static string FolderName
        {
            get
            {
                return "IMAGES";
            }
        }
        /***** New *****/
        public override bool New
        {
            get
            {
                // Always false, since a tab is only built from an ImageFile loaded by filename.
                return false;
            }
        }
        /***** HasChanged *****/
        public override bool HasChanged
        {
            get
            {
                // Change tracking lives in the model; this tab keeps no flag of its own.
                return imageFile.Changed();
            }
        }
        /***** DocumentView *****/
        public override FlowDocument DocumentView
        {
            get
            {
                // Builds a new FlowDocument on every get, so each read reflects the current Image.
                return GetPrintDoc();
            }
        }
        /***** CanPrint *****/
        public override bool CanPrint
        {
            get
            {
                return true;
            }
        }
        /***** Print *****/
        public override void Print(FlowDocument pageVisual)
        {
            // FlowDocument implements IDocumentPaginatorSource, which supplies the paginator that
            // PrintDocument needs.
            IDocumentPaginatorSource dps = pageVisual;
            PrintDialog pd = new();
            // PrintDocument prints to the dialog's current print queue without calling ShowDialog,
            // and the job description is empty.
            pd.PrintDocument(dps.DocumentPaginator, "");
        }
        /***** GetPrintDoc *****/
        public FlowDocument GetPrintDoc()
        {
            // White background and a 14-point Georgia body; the heading below overrides this with
            // 24-point bold.
            FlowDocument doc = new()
            {
                FontFamily = new FontFamily("Georgia"),
                FontSize = 14.0,
                Background = new SolidColorBrush(Color.FromRgb(255, 255, 255))
            };
            Section sec = new();
            Paragraph firstParagraph = new();
            firstParagraph.Inlines.Add(new Run(Properties.Resources.ImagePrintoutTitle));
            firstParagraph.FontSize = 24;
            firstParagraph.FontWeight = FontWeights.Bold;
            sec.Blocks.Add(firstParagraph);
            doc.Blocks.Add(sec);
            // create the 2nd section of the document
            sec = new Section();
            doc.Blocks.Add(sec);
            // Source is this view model's Image property, the BitmapImage from the ImageFile.
            Image img = new()
            {
                Source = Image
            };
            // A UIElement such as Image can appear in flow content only when wrapped in a
            // BlockUIContainer.
            sec.Blocks.Add(new BlockUIContainer(img));
            return doc;
        }
        /***** Save *****/
        public override bool Save()
        {
            // Plain Save writes nothing and reports failure; only SaveAs writes the image.
            return false;
        }
        /***** SaveAs *****/
        public override bool SaveAs(string filename)
        {
            // FileMode.Create overwrites an existing file and truncates it. Any failure while
            // creating or encoding the file shows a warning dialog and returns false.
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create))
                {
                    // The data is written as a bitmap, the format the filter offers.
                    BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                    // The single frame is created from the current bitmap, so the file contains
                    // one image.
                    encoder.Frames.Add(BitmapFrame.Create(Image));
                    encoder.Save(stream);
                }
            }
            catch (Exception e)
            {
                // The warning goes through this tab's own Dialogs collection.
                new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorSave,
                    Message = e.Message,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
            // Reached only after encoder.Save has finished and the using block has closed the
            // stream.
            return true;
        }
        /***** SaveImage *****/
        private void SaveImage()
        {
            // The dialog uses this tab's Save As title and the BMP filter, so the chosen name
            // matches the format SaveAs writes.
            SaveFileDialogViewModel saveFileDialog = new()
            {
                Title = SaveAsTitle,
                Filter = SaveFileFilterPattern,
                CheckFileExists = true
            };
            if (saveFileDialog.Show(Dialogs))
            {
                // SaveAs's result is ignored here; SaveAs has already shown any failure.
                SaveAs(saveFileDialog.FileName);
            }
        }
        /***** MouseUp *****/
        public override void MouseUp()
        { }
        /***** MouseDown *****/
        public override void MouseDown()
        { }
    }
}
