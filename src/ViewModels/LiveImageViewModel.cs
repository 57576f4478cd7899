/*
 * Presents a live screen image from a remote device as a closable tab, driving it through a
 * LiveImage object built over a given connection. That object's close requests and its
 * connection-progress changes are re-raised here so the tab and its bindings follow them. The view
 * writes its rendered size and pointer position into MouseX, MouseY, ActualWidth and ActualHeight
 * before calling MouseDown or MouseUp, which scale that point to image pixels and pass it on. The
 * current frame can be written out as a JPEG, and NewLiveImage opens a port dialog, builds a
 * serial connection and adds the new tab to the main window.
 */
using SoldaNex.Models;
using SoldaNex.Properties;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SoldaNex.ViewModels
{
    public class LiveImageViewModel : Tab 
    {
        /// <summary>
        /// The start flag is honoured only when open is also true, so start without open creates
        /// the tab without listening. Logging true hides the logging area and false shows it.
        /// isValid is set through the field, so no IsValid change notification is raised here.
        /// </summary>
        public LiveImageViewModel(IConnection connection, bool open, bool start, bool logging, MainWindowViewModel mainVM)
            :base(mainVM)
        {
            LiveImage = new LiveImage(connection, logging);
            LiveImage.CloseRequested += LiveImage_CloseRequested;

            if(open)
            {
                if(start)
                {
                    liveImage.StartListening();
                }
            }

            if(logging)
            {
                LoggingVisible = Visibility.Hidden;
            }
            else
            {
                LoggingVisible = Visibility.Visible;
            }

            isValid = true;
        }

        ~LiveImageViewModel()
        {
            liveImage = null;
        }

        private void LiveImage_CloseRequested(object sender, CloseRequestedEventArgs data)
        {
            OnCloseRequested(data);
        }

        /// <summary>
        /// Only the two connection-progress names are re-raised under this view model's own
        /// property names. Changes to the image, serial number or message from LiveImage are not
        /// passed on by this handler.
        /// </summary>
        private void LiveImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(ConnectionProgress):
                    {
                        OnPropertyChanged(nameof(ConnectionProgress));
                        break;
                    }
                case nameof(ConnectionProgressVisible):
                    {
                        OnPropertyChanged(nameof(ConnectionProgressVisible));
                        break;
                    }
            }
        }

        #region COMMANDS

        public ICommand SaveFileCommand => new RelayCommand(p => { SaveImage(); });

        public override bool CanPrint => false;
        #endregion

        public override System.Windows.Documents.FlowDocument DocumentView => null;

        public override string Header => Resources.LiveImageHeader;

        /// <summary>
        /// Shows the validation error only while its message is visible, and an empty tooltip
        /// otherwise.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if(ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage;
                }
                else
                {
                    return "";
                }
            }
        }

        private Visibility loggingVisible;
        public Visibility LoggingVisible 
        {
            get { return loggingVisible; }
            set
            {
                loggingVisible = value;
                OnPropertyChanged(nameof(LoggingVisible));
            }
        }

        private LiveImage liveImage;
        /// <summary>
        /// Unsubscribing from the previous instance before attaching to the new one keeps a single
        /// subscription, so a replaced LiveImage no longer pushes its progress changes into this
        /// tab.
        /// </summary>
        public LiveImage LiveImage
        {
            get { return liveImage; }
            set
            {
                //clean up old event handlers
                if(liveImage != null)
                {
                    liveImage.PropertyChanged -= LiveImage_PropertyChanged;
                }

                liveImage = value;

                liveImage.PropertyChanged += LiveImage_PropertyChanged;

                OnPropertyChanged(nameof(LiveImage));
            }
        }

        public WriteableBitmap Image => liveImage.Image;
        public string SerialNumber => liveImage.SerialNumber;
        public string Message => liveImage.Message;

        private bool canSave = true;
        /// <summary>
        /// Reads true when either the stored flag or IsValid is true. For example, with IsValid
        /// true, setting CanSave to false still reads back as true.
        /// </summary>
        public override bool CanSave
        {
            get { return canSave || IsValid; }
            set
            {
                canSave = value;
                OnPropertyChanged(nameof(CanSave));
            }
        }

        private bool isValid;
        public override bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public override bool CanClose => true;

        public override string SaveTitle => Resources.LiveImageSaveTitle;

        public override string SaveAsTitle => Resources.LiveImageSaveAsTitle;
        public override string SaveFileFilterPattern => Resources.LiveImageSaveFileName + " (*.jpg)|*.jpg";

        public override string SaveFileDefaultName => Resources.LiveImageSaveDefaultFileName;
        public override string DefaultFileFolder => BuildDefaultFileFolder;

        /// <summary>
        /// The default save folder comes from the base helper, given the main window view model and
        /// the fixed folder name below.
        /// </summary>
        public string BuildDefaultFileFolder => GetFolderPath(mainVM, FolderName);
        public static string FolderName => "IMAGES";
        public override bool New => false;

        public override bool HasChanged => false;

        private double mouseX = 999;
        public double MouseX
        {
            get { return mouseX; }
            set
            {
                mouseX = value;
                OnPropertyChanged(nameof(MouseX));
            }
        }

        private double mouseY = 999;
        public double MouseY
        {
            get { return mouseY; }
            set
            {
                mouseY = value;
                OnPropertyChanged(nameof(MouseY));
            }
        }

        /// <summary>
        /// Starting at 1 keeps the scale factor in MouseUp and MouseDown finite before the view
        /// reports its real size; until then the factor is the image's full pixel width or height.
        /// </summary>
        private double actualHeight = 1;
        public double ActualHeight
        {
            get { return actualHeight; }
            set
            {
                actualHeight = value;
                OnPropertyChanged(nameof(ActualHeight));
            }
        }

        private double actualWidth = 1;
        public double ActualWidth
        {
            get { return actualWidth; }
            set
            {
                actualWidth = value;
                OnPropertyChanged(nameof(ActualWidth));
            }
        }
        public int ConnectionProgress => liveImage.ConnectionProgress;
        public bool ConnectionProgressVisible => liveImage.ConnectionProgressVisible;

        /// <summary>
        /// Listening is stopped before the base close runs, so the connection is released while the
        /// tab is removed.
        /// </summary>
        public override void Close()
        {
            liveImage.StopListening();

            base.Close();
        }

        /// <summary>
        /// Plain Save does nothing and reports failure, so writing the image only happens through
        /// SaveAs with a chosen file name.
        /// </summary>
        public override bool Save()
        {
            return false;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file of that name. Any exception from opening,
        /// encoding or writing is caught, shown as a warning box, and turned into a false result.
        /// </summary>
        public override bool SaveAs(string filename)
        {
            try
            {
                using(FileStream stream = new FileStream(filename, FileMode.Create))
                {
                    // JPEG, the format the save dialog offers.
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(liveImage.Image));
                    encoder.Save(stream);

                    return true;
                }
            }
            catch
            {
                MessageBoxViewModel message = new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorSave,
                    Message = Resources.LiveImageSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };

                message.Show(Dialogs);

                return false;
            }
        }

        /// <summary>
        /// The result of SaveAs is not checked here, because SaveAs already reports its own errors
        /// to the user.
        /// </summary>
        private void SaveImage()
        {
            SaveFileDialogViewModel dialog = new SaveFileDialogViewModel()
            {
                Title = SaveAsTitle,
                Filter = SaveFileFilterPattern,
                CheckFileExists = true
            };

            if(dialog.Show(Dialogs))
            {
                SaveAs(dialog.FileName);
            }
        }

        /// <summary>
        /// Each pointer coordinate is scaled from the displayed size to the image size and then
        /// truncated toward zero. For example, an 800-pixel-wide image shown 400 units wide with
        /// MouseX at 150.7 gives (800 / 400) * 150.7 = 301.4, sent as 301.
        /// </summary>
        public override void MouseUp()
        {
            // Until the first screen arrives there is no pixel to map the click to.
            if(Image == null)
            {
                return;
            }

            //calculate X and Y position to send
            int scaledX = (int)((Image.PixelWidth / ActualWidth) * MouseX);
            int scaledY = (int)((Image.PixelHeight / ActualHeight) * MouseY);

            LiveImage.SendMouseUp(scaledX, scaledY);
        }

        /// <summary>
        /// Uses the same scaling as MouseUp, so a press and its release over the same spot reach
        /// the device at the same pixel.
        /// </summary>
        public override void MouseDown()
        {
            // Until the first screen arrives there is no pixel to map the click to.
            if(Image == null)
            {
                return;
            }

            //calculate X and Y position to send
            int scaledX = (int)((Image.PixelWidth / ActualWidth) * MouseX);
            int scaledY = (int)((Image.PixelHeight / ActualHeight) * MouseY);

            LiveImage.SendMouseDown(scaledX, scaledY);
        }

        /// <summary>
        /// The dialog drives all further work through its callbacks: OK creates the connection and
        /// tab, while cancel and close only dismiss it.
        /// </summary>
        public static void NewLiveImage(MainWindowViewModel mainVM)
        {
            //get port
            SerialConnectionDialogViewModel port = new SerialConnectionDialogViewModel(true)
                {
                    Message = Resources.LiveImageSelectPortMessage,
                    Caption = Resources.LiveImageSelectPortCaption,
                    OnOk = sender =>
                    {
                        // The serial connection is made from the port picked in the dialog, which
                        // is then closed before the tab is built.
                        SerialConnection serialConnection = new SerialConnection(sender.COMPort);

                        sender.Close();

                        // Opens the tab already listening, with logging false so the logging area
                        // stays visible.
                        LiveImageViewModel liveImageVM = new LiveImageViewModel(serialConnection, true, true, false, mainVM);

                        if (liveImageVM != null)
                        {
                            mainVM.AddTab(liveImageVM);
                        }
                    },
                    OnCancel = sender =>
                    {
                        sender.Close();
                    },
                    OnCloseRequest = sender =>
                    {
                        sender.Close();
                    }
                };

            port.Show(mainVM.Dialogs);
        }
    }
}
