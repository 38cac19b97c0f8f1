using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BulletinBoard.Share;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// The pictures of the board: the cache bitmap (gadgets and ink, without the background),
	/// the previews of the boards list and the taskbar, and the thumbnail of a shared board.
	/// </summary>
	public partial class Board
	{
		BitmapSource _cacheBitmap;

		/// <summary>
		/// The board's gadgets and ink at board size, drawn again only after a change. A board not
		/// loaded yet gives the bitmap saved by SaveCacheBitmap.
		/// </summary>
		public BitmapSource GetCacheBitmapSource()
		{
			if (IsDeserializeDelaying)
			{
				if (_cacheBitmap == null)
				{
					_cacheBitmap = LoadCacheBitmap();
				}
				return _cacheBitmap;
			}
			if (_cacheBitmap == null || IsCaptureChanged)
			{
				_cacheBitmap = Capture();
				IsCaptureChanged = false;
			}
			return _cacheBitmap;
		}

		BitmapSource Capture()
		{
			Size size = CacheBitmapSize;
			int width = Math.Max(1, (int)Math.Ceiling(size.Width));
			int height = Math.Max(1, (int)Math.Ceiling(size.Height));

			// A board outside the window has no layout yet.
			if (GadgetsCanvas.ActualWidth == 0 || GadgetsCanvas.ActualHeight == 0)
			{
				GadgetsCanvas.Measure(size);
				GadgetsCanvas.Arrange(new Rect(size));
			}
			RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, Globals.DEFAULT_DPI, Globals.DEFAULT_DPI, PixelFormats.Pbgra32);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				dc.DrawRectangle(CreateBoardBrush(), null, new Rect(0, 0, size.Width, size.Height));
			}
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}

		BitmapSource LoadCacheBitmap()
		{
			try
			{
				if (LocalStorage != null && CacheFileName != null && LocalStorage.FileExists(CacheFileName))
				{
					return StorageHelper.CreateBitmapSoruceFromStorage(LocalStorage, CacheFileName);
				}
			}
			catch (Exception e)
			{
				MyDebug.WriteLine(e);
			}
			return null;
		}

		/// <summary>
		/// The cache bitmap drawn at the given size.
		/// </summary>
		public BitmapSource GetPreviewBitmapSource(int width, int height)
		{
			RenderTargetBitmap bitmap = new RenderTargetBitmap(Math.Max(1, width), Math.Max(1, height),
				Globals.DEFAULT_DPI, Globals.DEFAULT_DPI, PixelFormats.Pbgra32);
			BitmapSource cache = GetCacheBitmapSource();
			if (cache != null)
			{
				DrawingVisual visual = new DrawingVisual();
				using (DrawingContext dc = visual.RenderOpen())
				{
					dc.DrawImage(cache, new Rect(0, 0, width, height));
				}
				bitmap.Render(visual);
			}
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// What a board button shows: a placeholder for a hidden board, the cache bitmap, or the
		/// board itself drawn live.
		/// </summary>
		public FrameworkElement GetPreviewElement(double width, double height, bool isCache)
		{
			if (IsHidden)
			{
				HiddenBoardPreview hidden = new HiddenBoardPreview();
				hidden.Width = width;
				hidden.Height = height;
				return hidden;
			}
			if (isCache || IsDeserializeDelaying)
			{
				Image image = new Image();
				image.Width = width;
				image.Height = height;
				image.Stretch = Stretch.Fill;
				image.Source = GetCacheBitmapSource();
				return image;
			}
			Rectangle rect = new Rectangle();
			rect.Width = width;
			rect.Height = height;
			rect.Fill = CreateBoardBrush();
			return rect;
		}

		/// <summary>
		/// Paints the whole board area, however far the gadgets reach.
		/// </summary>
		VisualBrush CreateBoardBrush()
		{
			Size size = GetBoardSize();
			VisualBrush brush = new VisualBrush(GadgetsCanvas);
			brush.ViewboxUnits = BrushMappingMode.Absolute;
			brush.Viewbox = new Rect(0, 0, size.Width, size.Height);
			brush.Stretch = Stretch.Fill;
			return brush;
		}

		/// <summary>
		/// Saves the cache bitmap beside the board, for the board buttons of the next start.
		/// </summary>
		public void SaveCacheBitmap()
		{
			if (string.IsNullOrEmpty(CacheFileName))
			{
				CacheFileName = BoardsXml.DEFAULT_CACHE_FILE_NAME;
			}
			if (IsDeserializeDelaying)
			{
				// The saved one is still right.
				return;
			}
			SavePng(GetCacheBitmapSource(), CacheFileName);
		}

		/// <summary>
		/// Saves the picture that the share of the board shows: the background and the gadgets,
		/// Globals.DEFAULT_PREVIEW_WIDTH wide.
		/// </summary>
		public void SaveThumbnail()
		{
			Size boardSize = GetBoardSize();
			double width = Globals.DEFAULT_PREVIEW_WIDTH;
			double height = width * boardSize.Height / boardSize.Width;
			RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, Math.Max(1, (int)height),
				Globals.DEFAULT_DPI, Globals.DEFAULT_DPI, PixelFormats.Pbgra32);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				Rect rect = new Rect(0, 0, width, height);
				dc.DrawRectangle(BorderBackground, null, rect);
				BitmapSource cache = GetCacheBitmapSource();
				if (cache != null)
				{
					dc.DrawImage(cache, rect);
				}
			}
			bitmap.Render(visual);
			SavePng(bitmap, BoardShareXml.DEFAULT_THUMBNAIL_NAME);
		}

		void SavePng(BitmapSource bitmap, string fileName)
		{
			if (bitmap == null)
			{
				return;
			}
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (MemoryStream stream = new MemoryStream())
			{
				encoder.Save(stream);
				LocalStorage.Create(fileName, stream);
			}
		}
	}
}
