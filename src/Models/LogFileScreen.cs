using MVVMHelperCore;
using SoldaNex.ViewModels;

namespace SoldaNex.Models
{
    /// <summary>
    /// A screen-image log: the header followed by the instrument's screen image, an
    /// indexed-colour BMP, in the bytes right after "##EN\r\n".
    /// </summary>
    public class LogFileScreen : ModelBase
    {
        private LogFileHeader header;
        private byte[] imageData;

        /// <summary>
        /// Takes the image from the file's bytes, starting at imageOffset. The header has already
        /// been parsed from fileText.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">The file ends before imageOffset.</exception>
        public LogFileScreen(LogFileHeader header, string fileText, byte[] fileBytes, int imageOffset, ProgressReporter pr)
        {
            this.header = header;
            imageData = fileBytes[imageOffset..];
        }

        /// <summary>
        /// The header read from between "##ST" and "##EN".
        /// </summary>
        public LogFileHeader Header
        {
            get => header;
            set
            {
                header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// The bytes of the screen image (a BMP file).
        /// </summary>
        public byte[] ImageData
        {
            get => imageData;
            set
            {
                imageData = value;
                OnPropertyChanged(nameof(ImageData));
            }
        }

        /// <summary>
        /// The log is never edited.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged;
        }
    }
}
