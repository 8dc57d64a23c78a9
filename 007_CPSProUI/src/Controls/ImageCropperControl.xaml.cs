/*
 * Lets the user crop a shown image. On Loaded, a CroppingAdorner is attached over the
 * originalImage element, and each CropChanged it raises re-crops the image through BpsCrop into
 * the read-only CroppedImage. Setting OriginalImage replaces CroppedImage with a 128x128 scaled
 * preview and recomputes AspectRatio. On Unloaded the adorner is unsubscribed and removed from its
 * layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Prinonia.Controls;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for ImageCropperControl.xaml
	/// </summary>
	public partial class ImageCropperControl : UserControl
	{
		/// <summary>
		/// Shared default for CropMaskBrush, created in the static constructor before that property
		/// is registered, because its metadata uses this brush.
		/// </summary>
		private static readonly Brush _defaultCropBrush;
		/// <summary>
		/// Created in the Loaded handler and used by CropChanged and the Unloaded handler.
		/// </summary>
		private CroppingAdorner _cropAdorner;

		public static readonly DependencyProperty CropMaskBrushProperty;
		public static readonly DependencyProperty OriginalImageProperty;
		/// <summary>
		/// Private keys let only this class write CroppedImage and AspectRatio; other code sees
		/// read-only dependency properties.
		/// </summary>
		private static readonly DependencyPropertyKey CroppedImagePropertyKey;
		public static DependencyProperty CroppedImageProperty;
		private static DependencyPropertyKey AspectRatioPropertyKey;
		public static DependencyProperty AspectRatioProperty;

		static ImageCropperControl()
		{
			OriginalImageProperty = DependencyProperty.Register("OriginalImage", typeof(BitmapSource), typeof(ImageCropperControl), new PropertyMetadata(null, OriginalImageChanged));
			CroppedImagePropertyKey = DependencyProperty.RegisterReadOnly("CroppedImage", typeof(BitmapSource), typeof(ImageCropperControl), new FrameworkPropertyMetadata());
			CroppedImageProperty = CroppedImagePropertyKey.DependencyProperty;
			AspectRatioPropertyKey = DependencyProperty.RegisterReadOnly("AspectRatio", typeof(double), typeof(ImageCropperControl), new FrameworkPropertyMetadata(1.0));
			AspectRatioProperty = AspectRatioPropertyKey.DependencyProperty;

			Color black = Colors.Black;
			// An alpha of 170 out of 255 makes the mask a partly see-through black.
			black.A = 170;
			_defaultCropBrush = new SolidColorBrush(black);
			// Frozen so that the one brush instance can be shared as the default value by every
			// control instance.
			_defaultCropBrush.Freeze();
			CropMaskBrushProperty = DependencyProperty.Register("CropMaskBrush", typeof(Brush), typeof(ImageCropperControl), new PropertyMetadata(_defaultCropBrush));
		}

		public ImageCropperControl()
		{
			InitializeComponent();
			this.Loaded += ImageCropperControl_Loaded;
			this.Unloaded += ImageCropperControl_Unloaded;
		}

		private void ImageCropperControl_Unloaded(object sender, RoutedEventArgs e)
		{
			_cropAdorner.CropChanged -= _cropAdorner_CropChanged;
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(originalImage);
			layer?.Remove(_cropAdorner);
		}

		private void ImageCropperControl_Loaded(object sender, RoutedEventArgs e)
		{
			//Initialize image overlay so it contains the full image.

			//Image overlay bounds when maximized
			Rect cropBounds = new Rect(originalImage.ActualWidth * 0.5 - Math.Min(originalImage.ActualWidth * 0.5, originalImage.ActualHeight * 0.5) * 0.5,
				originalImage.ActualHeight * 0.5 - Math.Min(originalImage.ActualWidth * 0.5, originalImage.ActualHeight * 0.5) * 0.5,
				Math.Min(originalImage.ActualWidth * 0.5, originalImage.ActualHeight * 0.5),
				Math.Min(originalImage.ActualWidth * 0.5, originalImage.ActualHeight * 0.5));

			_cropAdorner = new CroppingAdorner(originalImage, cropBounds);
			_cropAdorner.CropMode = CropMode.Shaped;
			//Associate the crop mask style property with the dependency property.
			BindingOperations.SetBinding(_cropAdorner, CroppingAdorner.FillProperty, new Binding() { Source = this, Path = new PropertyPath("CropMaskBrush"), Mode = BindingMode.OneWay } );
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(originalImage);
			if (layer == null)
			{
				// Adorners need an adorner layer above the image in the visual tree; without one,
				// loading fails here.
				throw new Exception("Unable to create image crop controls: No adorner layer found in the visual tree.");
			}
			layer.Add(_cropAdorner);

			//Register for when the image overlay changes so we can crop the underlying image when we can get more information.
			_cropAdorner.CropChanged += _cropAdorner_CropChanged;

			//Update the resolution of the cropped image so we can show it.
			BitmapSource cropped = _cropAdorner.BpsCrop();
			// An initial crop is taken right away, so CroppedImage matches the starting rectangle
			// before any user edit.
			this.CroppedImage = cropped;
		}

		private void _cropAdorner_CropChanged(object sender, RoutedEventArgs e)
		{
			BitmapSource cropped = _cropAdorner.BpsCrop();
			this.CroppedImage = cropped;
		}

		public Brush CropMaskBrush
		{
			get { return (Brush)GetValue(CropMaskBrushProperty); }
			set { SetValue(CropMaskBrushProperty, value); }
		}

		public BitmapSource OriginalImage
		{
			get { return (BitmapSource)GetValue(OriginalImageProperty); }
			set { SetValue(OriginalImageProperty, value); }
		}

		private static void OriginalImageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ImageCropperControl control = o as ImageCropperControl;
			if (control != null && control.OriginalImage != null)
			{
				//Assign a default cropped image.
				control.SetValue(CroppedImagePropertyKey, new TransformedBitmap(control.OriginalImage, new ScaleTransform(128.0 / control.OriginalImage.PixelWidth, 128.0 / control.OriginalImage.PixelHeight)));

				//Calculate the aspect ratio of the original image so we can hard-cap the editor move bounds.
				control.SetValue(AspectRatioPropertyKey, Math.Round((control.OriginalImage.PixelWidth * 1.0) / control.OriginalImage.PixelHeight, 3));

				return;
			}

			// With no image, CroppedImage is cleared and AspectRatio falls back to the 1.0
			// default.
			o.SetValue(CroppedImagePropertyKey, null);
			o.SetValue(AspectRatioPropertyKey, 1.0);
		}

		public BitmapSource CroppedImage
		{
			get { return (BitmapSource)GetValue(CroppedImageProperty); }
			private set { SetValue(CroppedImagePropertyKey, value); }
		}

		public double AspectRatio
		{
			get { return (double)GetValue(AspectRatioProperty); }
			private set { SetValue(AspectRatioPropertyKey, value); }
		}
	}
}
