using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SoldaNex.Views;

public class AutoGreyableImage : Image
{
	public AutoGreyableImage()
	{
	}

	static AutoGreyableImage()
	{
		// The default stays true so images start enabled; each change of IsEnabled swaps the
		// source.
		IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
	}

	private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
	{
		if (source is AutoGreyableImage image)
		{
			var enable = Convert.ToBoolean(args.NewValue);
			// Greyscale drops alpha, so the original bitmap is reused as an opacity mask to keep
			// transparent areas clear.
			if (!enable)
			{
				//Create a BitmapImage from the URI passed to the Source Property
				var bitmapImage = new BitmapImage(new Uri(image.Source.ToString()!));

				//Create a FormatConvertedBitmap and convert the bitmapImage to a Gray scale bitmap
				image.Source = new FormatConvertedBitmap(bitmapImage, PixelFormats.Gray32Float, null, 0);

				//Use the bitmapImage as OpacityMask for the Image
				image.OpacityMask = new ImageBrush(bitmapImage);
			}
			else
			{
				// Assumes the image was greyed before; enabling an image whose source is not a
				// FormatConvertedBitmap throws.
				image.Source = ((FormatConvertedBitmap)image.Source).Source;
				image.OpacityMask = null;
			}
		}
	}
}
