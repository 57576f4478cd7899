using System;
using System.IO;
using System.Windows.Media.Imaging;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// A screen image saved by the instrument (a .bmp file).
    /// </summary>
    public class ImageFile : ModelBase
    {
        /// <summary>
        /// Loads the image. The file is read completely and closed again; a file that is not an
        /// image throws.
        /// </summary>
        /// <param name="filename">The image file.</param>
        public ImageFile(string filename)
        {
            Filename = filename;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(Path.GetFullPath(filename));
            bitmap.EndInit();
            Image = bitmap;
        }

        private string filename;

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        public string Filename
        {
            get => filename;
            set
            {
                filename = value;
                OnPropertyChanged(nameof(Filename));
            }
        }

        private BitmapImage image;

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public BitmapImage Image
        {
            get => image;
            set
            {
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// An image file is never edited.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool Changed()
        {
            return false;
        }
    }
}
