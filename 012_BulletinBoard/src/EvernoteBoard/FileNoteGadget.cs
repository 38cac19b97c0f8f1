using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using EvernoteLib;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Gadget;

namespace BulletinBoard.EvernoteBoard
{
	/// <summary>
	/// The inside of a note gadget whose note holds a single attached file: the file's thumbnail
	/// or icon with its name under it. Double click opens the file (a working copy the sync
	/// uploads when it changes; a download for read-only shared notes), the tooltip is the file
	/// preview with the note's header, and NoteGadget drags the file out.
	/// </summary>
	class FileNoteGadget : INoteGadget, IPreviewable
	{
		const int IMAGE_SIZE = 256;

		NoteGadget _noteGadget;
		EvernoteCache _cache;
		NoteCache _note;
		Grid _element = new Grid();
		Image _image = new Image();
		TextBlock _textName = new TextBlock();

		public FileNoteGadget(NoteGadget gadget)
		{
			_noteGadget = gadget;

			_element.RowDefinitions.Add(new RowDefinition());
			_element.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_image.Stretch = Stretch.Uniform;
			_textName.TextAlignment = TextAlignment.Center;
			_textName.TextTrimming = TextTrimming.CharacterEllipsis;
			_textName.HorizontalAlignment = HorizontalAlignment.Center;
			Grid.SetRow(_textName, 1);
			_element.Children.Add(_image);
			_element.Children.Add(_textName);
		}

		public void InitializeFromNote(EvernoteCache cache, NoteCache note, IGadgetStorage storage, double width, double height)
		{
			_cache = cache;
			_note = note;
			_element.Width = width;
			_element.Height = height;
			UpdateContent();
		}

		public void Deserialize(EvernoteCache cache, NoteCache note, XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			InitializeFromNote(cache, note, storage, width, height);
		}

		/// <summary>
		/// File notes are made from dropped files, never from a new gadget.
		/// </summary>
		public void InitializeNew(object sender, EvernoteCache cache, string noetbookCacheGuid)
		{
			throw new NotSupportedException();
		}

		void UpdateContent()
		{
			ResourceCache resource = _note.FirstResource;
			if (resource != null)
			{
				_textName.Text = resource.FileName;
				_image.Source = GetFileImage(resource.GetFullPath());
			}
			else
			{
				_textName.Text = _note.Title;
				_image.Source = null;
			}
		}

		/// <summary>
		/// The shell's thumbnail of the file, or its icon when it has none.
		/// </summary>
		static ImageSource GetFileImage(string path)
		{
			var builder = new ThumbnailBuilder();
			if (!builder.CreateImageFactory(path))
			{
				return null;
			}
			try
			{
				return builder.ExtractThumbnail(IMAGE_SIZE, IMAGE_SIZE) ?? builder.ExtractIconImage(IMAGE_SIZE, IMAGE_SIZE);
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
				return null;
			}
			finally
			{
				builder.ReleaseImageFactory();
			}
		}

		public FrameworkElement GetFrameworkElement()
		{
			return _element;
		}

		/// <summary>
		/// The image comes from the file itself, not from the note's thumbnail.
		/// </summary>
		public void ThumbnailUpdated(string path)
		{
		}

		public bool IsRotatable()
		{
			return true;
		}

		public bool IsHeightResizable()
		{
			return true;
		}

		public bool IsWidthResizable()
		{
			return true;
		}

		public ResizeType IsResizable()
		{
			return ResizeType.AllEdge;
		}

		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
		}

		/// <summary>
		/// A file the preview handles shows in the file preview; any other gets the text tooltip.
		/// </summary>
		public ToolTipType ToolTipOpening(ref object customContent)
		{
			ResourceCache resource = _note.FirstResource;
			if (resource != null && FileGadgetPreview.StartPreview(_noteGadget, resource.GetFullPath(), true))
			{
				return ToolTipType.Custom;
			}
			return ToolTipType.Default;
		}

		/// <summary>
		/// Nothing on the board is needed: the image and the file come from the note.
		/// </summary>
		public void OnPinned(IBulletinBoard board)
		{
		}

		public void OnSetSize(ref Size size, ResizeEdge edge)
		{
			_element.Width = size.Width;
			_element.Height = size.Height;
		}

		public void OnDoubleClick(Point pointOnGadget)
		{
			ResourceCache resource = _note.FirstResource;
			if (resource == null)
			{
				return;
			}
			try
			{
				if (_cache.IsModifiable)
				{
					string copyPath = resource.GetOrCreateCopyPath();
					MyDebug.WriteLine("FileNoteGadget: open [{0}] copy [{1}]", resource.FileName, copyPath);
					ApiHelper.ShellExecuteFile(copyPath, null);
				}
				else
				{
					EvernoteBoardCommon.DownloadResource(resource);
				}
			}
			catch (Exception ex)
			{
				EvernoteBoardCommon.ShowEvernoteErrorMessage("EVERNOTE_ERROR", ErrorCode.EvernoteDownloadResource, ex);
			}
		}

		public NoteCache Note
		{
			get { return _note; }
		}

		public void UpdateNote(NoteCache note, bool contentChanged)
		{
			_note = note;
			if (contentChanged)
			{
				UpdateContent();
			}
		}

		public bool CanUpdateContent()
		{
			return true;
		}

		public string GetTooltipText()
		{
			return NotePreviewHeader.GetNoteTooltipString(_cache, _note, null);
		}

		#region IPreviewable

		/// <summary>
		/// NoteGadget fills in Gadget and Element.
		/// </summary>
		public PreviewParam GetPreviewParam()
		{
			ResourceCache resource = _note.FirstResource;
			var param = new PreviewParam();
			param.DisplayName = resource.FileName;
			param.FilePath = resource.GetFullPath();
			param.ToolTipPath = resource.FileName;
			param.PreviewSize = NoteGadget.PreviewSize;
			param.AlternativeHeader = new NotePreviewHeader(_cache, _note, null);
			return param;
		}

		public ImageSource GetIconImageSource()
		{
			return _image.Source;
		}

		#endregion
	}
}
