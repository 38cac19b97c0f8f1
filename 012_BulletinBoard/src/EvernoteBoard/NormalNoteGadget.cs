/*
 * Shows a note on the board as a WPF Image filled from the note's cached thumbnail file, and
 * rescales that bitmap as the gadget is resized. InitializeFromNote, which Deserialize also uses,
 * creates the Image and calls UpdateThumbnail. UpdateThumbnail builds an ImageThumbnailBuilder
 * once the thumbnail file exists. If the file is missing, it asks the cache to create it and
 * returns. ThumbnailUpdated drops the builder and goes through that path again. OnSetSize rebuilds
 * the bitmap only when the builder reports a large enough size change, and caps the height to the
 * image's aspect ratio.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BulletinBoard;
using BulletinBoard.Gadget;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    class NormalNoteGadget : INoteGadget
    {
        String _noteCacheGuid;


        /// <summary>
        /// Static, so one NotePreview instance is shared by every NormalNoteGadget; ToolTipOpening
        /// passes it the board, cache and note of the gadget being hovered.
        /// </summary>
        private static NotePreview _notePreview = new NotePreview(true);

        private NoteCache _note;
        private EvernoteCache _cache;
        private Image _image;
        private IBulletinBoard _board;
        /// <summary>
        /// Stays null until the thumbnail file exists. ThumbnailUpdated sets it back to null so the
        /// next UpdateThumbnail reads the file again.
        /// </summary>
        private ImageThumbnailBuilder _thumbnailBuilder;

        public NoteCache Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
        }

        public NormalNoteGadget()
        {
        }

        /// <summary>
        /// Makes sure a builder exists, then rebuilds the bitmap at the Image's current size. It
        /// does nothing visible until the thumbnail file is on disk.
        /// </summary>
        private void UpdateThumbnail()
        {
            if (_thumbnailBuilder == null)
            {
                // 初回はサムネイルを作って ImageThumbnailBuilder を初期化
                String thumbPath = _note.ThumbnailPath;
                // With no file yet, creation is requested from the cache and the method returns
                // with the builder still null, so the next call checks the file again; Source
                // keeps whatever it had, which is null on the first call.
                if (!File.Exists(thumbPath))
                {
                    _cache.CreateNoteThumbnail(_note);
                    MyDebug.WriteLine("SetThumbnailPath: File not exist [{0}]", thumbPath);
                    return;
                }
                MyDebug.WriteLine("SetThumbnailPath: Initialize ThumbnailBuilder [{0}]", thumbPath);
                _thumbnailBuilder = new ImageThumbnailBuilder(thumbPath, false);
            }

            // A zero, negative or NaN width skips the rebuild and leaves the current Source in
            // place.
            Size imageSize = WpfUtility.GetSafeSize(_image);
            if (0 < imageSize.Width && !double.IsNaN(imageSize.Width))
            {
                UpdateThumbnail(imageSize.Width, imageSize.Height);
            }
            else
            {
                MyDebug.WriteLine("Image size invalid");
            }
        }

        /// <summary>
        /// Rebuilds only when the requested size differs from the builder's last bitmap.
        /// CurrentWidth is an int, so a fractional request such as 200.5 never matches 200 and
        /// always causes a rebuild.
        /// </summary>
        private void UpdateThumbnail(double width, double height)
        {
            if (width != _thumbnailBuilder.CurrentWidth || height != _thumbnailBuilder.CurrentHeight)
            {
                MyDebug.WriteLine("UpdateThumbnail: ({0}, {1}) -> ({2}, {3})", _thumbnailBuilder.CurrentWidth, _thumbnailBuilder.CurrentHeight, width, height);
                // サムネイルから作成
                _image.Source = _thumbnailBuilder.GetThumbnailBitmapSource(width, height);
            }
            else
            {
                MyDebug.WriteLine("UpdateThumbnail: Size not changed");
            }
        }

        /// <summary>
        /// UniformToFill makes the bitmap cover the whole box, cropping whatever overflows. The
        /// Image gets its size before UpdateThumbnail so that the measured size is the requested
        /// one.
        /// </summary>
        public void InitializeFromNote(EvernoteCache cache, NoteCache note, IGadgetStorage storage, double width, double height)
        {
            _cache = cache;
            _note = note;
            _noteCacheGuid = note.CacheGuid;
            _image = new Image();
            _image.Stretch = Stretch.UniformToFill;
            _image.Width = width;
            _image.Height = height;
            UpdateThumbnail();
        }

        /// <summary>
        /// The XML element is not read, and Serialize writes nothing, so restoring a gadget is the
        /// same as creating it from the note.
        /// </summary>
        public void Deserialize(EvernoteCache cache, NoteCache note, XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            InitializeFromNote(cache, note, storage, width, height);
        }

        public void OnPinned(IBulletinBoard board)
        {
            _board = board;
        }

        public FrameworkElement GetFrameworkElement()
        {
            return _image;
        }

        /// <summary>
        /// The path argument is ignored; clearing the builder forces the thumbnail file to be
        /// reloaded and its original size re-read.
        /// </summary>
        public void ThumbnailUpdated(String path)
        {
            _thumbnailBuilder = null;
            UpdateThumbnail();
        }

        public bool IsRotatable()
        {
            return true;
        }

        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
        }

        /// <summary>
        /// Ink notes get no tooltip. Other notes start the shared preview next to this gadget's
        /// Image and return Custom without setting customContent.
        /// </summary>
        public ToolTipType ToolTipOpening(ref object customContent)
        {
            if (Note.IsInkNote)
            {
                return ToolTipType.None;
            }
            _notePreview.ShowNotePreview(_board, _cache, _note, GetFrameworkElement(), NoteGadget.PreviewSize);
            return ToolTipType.Custom;
        }

        /// <summary>
        /// Adjusts the Image to the requested size and may shrink size.Height through the ref
        /// parameter, so the caller sees the clamped height.
        /// </summary>
        public void OnSetSize(ref Size size, ResizeEdge edge)
        {
            MyDebug.WriteLine("NormalNoteGadget.OnSetSize ({0})", size);
            try
            {
                // Once a bitmap is shown, NeedsUpdate's ratio thresholds decide whether to
                // rebuild, so small drags reuse the existing bitmap.
                if (_thumbnailBuilder != null && _image.Source != null)
                {
                    // All edge 対応で常に元サイズがわかっている
                    if (_thumbnailBuilder.NeedsUpdate(size.Width, size.Height))
                    {
                        MyDebug.WriteLine(" Needs update thumbnail");
                        UpdateThumbnail(size.Width, size.Height);
                    }
                }
                else
                {
                    MyDebug.WriteLine(" thumbnail is not initialized");
                    // Without a builder or a bitmap, the Image is sized first so that
                    // UpdateThumbnail measures the new size rather than the old one.
                    _image.Width = size.Width;
                    _image.Height = size.Height;
                    UpdateThumbnail();
                }

                // 横幅に合わせて作った場合の高さを計算してリミット
                if (_thumbnailBuilder != null && _thumbnailBuilder.OriginalWidth != 0)
                {
                    // Caps the height at what the image would be if it were fitted to the width.
                    // For example, an original of 800×600 resized to 400×500 gives 400×600/800 =
                    // 300, so size.Height becomes 300.
                    double maxHeight = size.Height;
                    if (0 < _thumbnailBuilder.OriginalWidth)
                    {
                        maxHeight = size.Width * _thumbnailBuilder.OriginalHeight / _thumbnailBuilder.OriginalWidth;
                    }

                    if (maxHeight < size.Height)
                    {
                        MyDebug.WriteLine(" max height [{0}]", maxHeight);
                        size.Height = maxHeight;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
            // This runs even after a caught exception, so the Image always takes the final size,
            // including the height clamp if it was applied.
            _image.Width = size.Width;
            _image.Height = size.Height;
        }

        public ResizeType IsResizable()
        {
            return ResizeType.AllEdge;
        }

        public bool IsHeightResizable()
        {
            return true;
        }

        public bool IsWidthResizable()
        {
            return true;
        }

        public void OnDoubleClick(Point pointOnGadget)
        {
            EvernoteBoardCommon.EditNote(_cache, _note);
        }

        /// <summary>
        /// Only the stored note is replaced and, on a content change, the thumbnail file is
        /// regenerated. The shown bitmap is left as is, and refreshing it goes through
        /// ThumbnailUpdated.
        /// </summary>
        public void UpdateNote(NoteCache note, bool contentChanged)
        {
            MyDebug.WriteLine("NormalNoteGadget.UpdateNote");
            _note = note;
            if (contentChanged)
            {
                MyDebug.WriteLine("Content changed. Update thumbnail");
                _cache.CreateNoteThumbnail(note);
            }
        }

        public bool CanUpdateContent()
        {
            return true;
        }

        /// <summary>
        /// Gadgets of this type are only made from an existing note, through InitializeFromNote or
        /// Deserialize.
        /// </summary>
        public void InitializeNew(Object sender, EvernoteCache cache, string noetbookCacheGuid)
        {
            throw new NotSupportedException();
        }

        public string GetTooltipText()
        {
            return NotePreviewHeader.GetNoteTooltipString(_cache, _note, null);
        }
    }
}
