/*
 * Hosts a shell preview handler inside a WindowsFormsHost so a file can be previewed in a movable,
 * resizable window. PreparePreview either installs a fresh label whose handle and size become the
 * preview target, or shows the image background instead. DoPreview then unloads any previous
 * handler, initializes the new one with FilePath, binds it to that handle and rect, and runs it. A
 * failure collapses the window to its file info row through HidePreviewArea, and the next
 * PreparePreview restores the saved height. The instance lock and _unloadAfterPreviewLock let
 * HidePreviewWindow postpone an unload until a running DoPreview has finished.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WF = System.Windows.Forms;
using DM = System.Drawing.Imaging;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Gadget;

namespace BulletinBoard.Preview
{
    /// <summary>
    /// PreviewWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewWindow : Window
    {
        #region Event

        /// <summary>
        /// Capture event.
        /// </summary>
        /// <param name="image">A captured image.</param>
        public delegate void CaptureEvent(Bitmap image);

        /// <summary>
        /// Capture event handler.
        /// </summary>
        /// <remarks>
        /// When User click capture button, this event is occurred.
        /// </remarks>
        public event CaptureEvent CaptureEventHandler;

        #endregion Event

        #region Private Field

        /// <summary>
        /// The handler currently loaded. DoPreview sets it before initializing, and UnloadPreview
        /// clears it, then unloads and releases it.
        /// </summary>
        IPreviewHandler _previewHandler;
        /// <summary>
        /// The host background packed as a COLORREF (red in the low byte, then green, then blue),
        /// passed to the handler's SetBackgroundColor.
        /// </summary>
        int _backgroundColorref;
        /// <summary>
        /// Native window and rect the handler is bound to. PreparePreview captures them, and
        /// DoPreview passes them to SetWindow and SetRect.
        /// </summary>
        IntPtr _handle;
        RECT _rect;

        WindowResizeGrip _resizeGrip;
        /// <summary>
        /// Height and MinHeight saved by HidePreviewArea before it collapses the window;
        /// PreparePreview puts them back.
        /// </summary>
        double _orgHeight;
        double _orgMinHeight;

        object _unloadAfterPreviewLock = new Object();
        /// <summary>
        /// Set by HidePreviewWindow while DoPreview is running, so that DoPreview performs the
        /// unload at its end and then clears the flag.
        /// </summary>
        bool _isUnloadAfterDoPreview;

        #endregion Private Field

        #region Delegate

        private delegate void NoArgDelegate();

        #endregion Delegate

        #region Constructor

        public PreviewWindow()
        {
            InitializeComponent();

            this.Closed += new EventHandler( PreviewWindow_Closed );
            this.SizeChanged += new SizeChangedEventHandler( PreviewWindow_SizeChanged );

            // Drag to move

            this.MouseLeftButtonDown += new MouseButtonEventHandler( PreviewWindow_MouseLeftButtonDown );
            this.MouseMove += new MouseEventHandler( PreviewWindow_MouseMove );
            this.MouseLeftButtonUp += new MouseButtonEventHandler( PreviewWindow_MouseLeftButtonUp );

            // Capture

            captureButton.Click += new RoutedEventHandler( captureButton_Click );

            // Resize grip

            _resizeGrip = new WindowResizeGrip( this, resizeArea );
            // While the grip is resizing, size changes are only flagged (see
            // PreviewWindow_SizeChanged). The handler rect is updated once the grip raises
            // Resized.
            _resizeGrip.Resized += () => { UpdatePreviewRect(); };

            // Background Color

            try
            {
                SolidColorBrush backBrush = (SolidColorBrush)formsHost.Background;
                System.Windows.Media.Color c = backBrush.Color;
                // Example: R=0x10, G=0x20, B=0x30 packs to 0x302010. If the background is not a
                // SolidColorBrush, the cast throws and the field keeps its default of 0.
                _backgroundColorref = ( c.R ) + ( c.G << 8 ) + ( c.B << 16 );
            }
            catch ( Exception e )
            {
                MyDebug.WriteLine( e );
            }
        }

        #endregion Constructor

        #region Capture

        /// <summary>
        /// By default the host control's window is captured, but a handler that exposes IOleWindow
        /// supplies its own window instead. The bitmap is disposed as soon as the event handlers
        /// return, so a subscriber must copy it to keep it.
        /// </summary>
        private void captureButton_Click( object sender, RoutedEventArgs e )
        {
            IntPtr handle = GetPreviewTargetHandle();

            IOleWindow oleWindow = _previewHandler as IOleWindow;
            if ( null != oleWindow )
            {
                oleWindow.GetWindow( out handle );
            }

            using ( Bitmap bmp = ApiHelper.WindowBlt( handle ) )
            {
                if ( null != CaptureEventHandler )
                {
                    CaptureEventHandler( bmp );
                }
            }
        }

        #endregion Capture

        #region Drag move

        private void PreviewWindow_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            _resizeGrip.MouseLeftButtonUp( sender, e );
        }

        /// <summary>
        /// The resize grip gets the press first; the window is dragged only when the grip does not
        /// claim it.
        /// </summary>
        private void PreviewWindow_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if ( _resizeGrip.MouseLeftButtonDown( sender, e ) )
                return;

            if ( Mouse.LeftButton == MouseButtonState.Pressed )
            {
                this.DragMove();
            }
        }

        private void PreviewWindow_MouseMove( object sender, MouseEventArgs e )
        {
            _resizeGrip.MouseMove( sender, e );
        }

        #endregion Drag move

        #region catch event

        /// <summary>
        /// During a grip resize the change is only recorded for the grip to act on later. Otherwise
        /// the handler rect follows the new size at once.
        /// </summary>
        private void PreviewWindow_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            if ( _resizeGrip.IsResizing )
            {
                _resizeGrip.IsSizeChanged = true;
                return;
            }

            this.UpdatePreviewRect();
        }

        #endregion catch event

        #region For Preview Target

        IntPtr GetPreviewTargetHandle()
        {
            return formsHost.Child.Handle;
        }

        WF.Control GetPreviewTargetControl()
        {
            return formsHost.Child;
        }

        #endregion For Preview Target

        #region Prepare for Preview

        /// <summary>
        /// Runs before DoPreview. With isHandler true it disposes the old hosted control, installs
        /// a black auto-sized label whose handle and size become _handle and _rect, and shows wait
        /// cursors. With false it shows the image background and clears _handle. Either way it
        /// disables capture, clears the icon, and restores the saved height if HidePreviewArea had
        /// collapsed the window.
        /// </summary>
        internal void PreparePreview( bool isHandler )
        {
            // Read before the visibilities change below, because after either branch runs,
            // IsCollapsed would always be false.
            bool isCollapsed = IsCollapsed;

            if ( null != formsHost.Child  )
            {
                formsHost.Child.Dispose();
            }
            formsHost.Child = null;

            if ( isHandler )
            {
                formsHost.Visibility = Visibility.Visible;
                this.borderImageBk.Visibility = Visibility.Hidden;

                WF.Label label = new WF.Label();
                label.BackColor = System.Drawing.Color.Black;
                label.AutoSize = true;
                formsHost.Child = label;

                // Reading Handle creates the label's native window if it does not exist yet, so
                // the handler gets a real parent window.
                _handle = GetPreviewTargetHandle();

                this.Cursor = System.Windows.Input.Cursors.Wait;
                GetPreviewTargetControl().Cursor = WF.Cursors.WaitCursor;

                // To show wait mouse cusor
                _rect = GetPreviewRect();
            }
            else
            {
                this.formsHost.Visibility = Visibility.Hidden;
                this.borderImageBk.Visibility = Visibility.Visible;
                _handle = IntPtr.Zero;
            }

            this.captureButton.IsEnabled = false;
            this.fileIconImage.Source = null;

            // To expand ALT

            if ( isCollapsed )
            {
                MyDebug.WriteLine( "Preview window was collapsed" );

                this.captureButton.Visibility = Visibility.Visible;
                this.resizeArea.Visibility = Visibility.Visible;

                this.MinHeight = _orgMinHeight;
                this.Height = _orgHeight;
            }
        }

        #endregion Prepare for Preview

        #region DoPreview

        /// <summary>
        /// Runs under the instance lock, which UnloadPreview also takes (re-entrantly here), so an
        /// unload from another thread waits for this preview to finish. IsPreviewing is true only
        /// inside this lock. If initialization fails or throws, the preview area is collapsed and
        /// the handler stays in _previewHandler until the next unload.
        /// </summary>
        internal void DoPreview( IPreviewHandler previewHandler )
        {
            lock ( this )
            {
                IsPreviewing = true;

                try
                {
                    UnloadPreview();

                    _previewHandler = previewHandler;

                    // Computed from FilePath before initialization; UnloadPreview reads it to
                    // decide whether to wait before calling Unload.
                    IsPreviewingExcel = PreviewHandlerManager.IsExcelPreviewHandler( this.FilePath );

                    // Apply transparent background

                    try
                    {
                        IPreviewHandlerVisuals previewHandlerVisual
                            = previewHandler as IPreviewHandlerVisuals;
                        if ( null != previewHandlerVisual )
                        {
                            previewHandlerVisual.SetBackgroundColor( _backgroundColorref );
                            MyDebug.WriteLine( "SetBackgroundColor [{0}]",
                                               _backgroundColorref.ToString( "x" ) );
                        }
                    }
                    catch ( Exception e )
                    {
                        MyDebug.WriteLine( e );
                    }

                    try
                    {
                        MyDebug.WriteLine( "InitializePreviewHandler - start " + App.GetMillisecondsAfterStart() );
                        bool ret = PreviewHandlerManager.InitializePreviewHandler( previewHandler, this.FilePath );
                        if ( ret == false )
                        {
                            MyDebug.WriteLine( "InitializePreviewHandler failed" );
                            HidePreviewArea();
                            // Returning here still runs the finally block and the deferred-unload
                            // check below.
                            return;
                        }
                        MyDebug.WriteLine( "InitializePreviewHandler - end " + App.GetMillisecondsAfterStart() );

                        // The handler is parented to the label created in PreparePreview, using
                        // the rect taken then: the label's size at origin 0,0.
                        previewHandler.SetWindow( _handle, ref _rect );
                        previewHandler.SetRect( ref _rect );

                        MyDebug.WriteLine( "DoPreview - start " + App.GetMillisecondsAfterStart() );
                        previewHandler.DoPreview();
                        MyDebug.WriteLine( "DoPreview - end " + App.GetMillisecondsAfterStart() );

                        MyDebug.WriteLine( "●DoPreview" );

                        // Queued with BeginInvoke onto the window's dispatcher. When it runs, it
                        // enables capture, restores arrow cursors, and refreshes the rect to the
                        // control's current size.
                        this.Dispatcher.BeginInvoke( new NoArgDelegate( () =>
                        {
                            this.captureButton.IsEnabled = true;
                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                            GetPreviewTargetControl().Cursor = WF.Cursors.Arrow;

                            UpdatePreviewRect();
                        } ) );
                    }
                    catch ( Exception e )
                    {
                        MyDebug.WriteLine( e );
                        HidePreviewArea();
                    }
                }
                catch ( Exception e )
                {
                    MyDebug.WriteLine( e );
                }

                finally
                {
                    IsPreviewing = false;
                }

                MyDebug.WriteLine( "DoPreview: End" );
            }

            // If HidePreviewWindow asked for an unload while this call was previewing, the unload
            // happens now, and the request is cleared even if the unload throws.
            lock ( _unloadAfterPreviewLock )
            {
                if ( _isUnloadAfterDoPreview )
                {
                    try
                    {
                        MyDebug.WriteLine( "DoPreview: _isUnloadAfterDoPreview." );
                        UnloadPreview();
                    }
                    catch ( Exception e )
                    {
                        MyDebug.WriteLine( e );
                    }
                    finally
                    {
                        _isUnloadAfterDoPreview = false;
                    }

                }
            }
        }

        #endregion DoPreview

        #region Hide

        /// <summary>
        /// Collapses the window to the first row of fileInfoGrid. It saves the current height and
        /// MinHeight for PreparePreview, collapses both the host and the background (which makes
        /// IsCollapsed true), and lets FileGadgetPreview reposition the window. It runs
        /// synchronously through Dispatcher.Invoke, so it can be called from DoPreview on any
        /// thread.
        /// </summary>
        internal void HidePreviewArea()
        {
            MyDebug.WriteLine( "HidePreviewArea" );
            this.Dispatcher.Invoke( new NoArgDelegate( () =>
            {
                this.captureButton.Visibility = Visibility.Hidden;

                _orgHeight = this.ActualHeight;
                _orgMinHeight = this.MinHeight;

                this.formsHost.Visibility = Visibility.Collapsed;
                this.borderImageBk.Visibility = Visibility.Collapsed;

                // Cut off ALT and Preview Area.

                this.MinHeight = this.fileInfoGrid.RowDefinitions[0].ActualHeight;

                this.Height = this.MinHeight;

                this.resizeArea.Visibility = Visibility.Hidden;

                FileGadgetPreview.SetPreviewWindowPosition( this );
            }));
        }

        /// <summary>
        /// Hides the window at once. If a preview is still running, it only sets
        /// _isUnloadAfterDoPreview under the lock that DoPreview checks at its end; otherwise it
        /// unloads immediately.
        /// </summary>
        internal void HidePreviewWindow()
        {
            this.Dispatcher.Invoke( new NoArgDelegate( () =>
            {
                this.Visibility = Visibility.Hidden;
            } ) );

            lock ( _unloadAfterPreviewLock )
            {
                if ( this.IsPreviewing )
                {
                    MyDebug.WriteLine( "HidePreviewWindow: Previewing." );
                    _isUnloadAfterDoPreview = true;
                }
                else
                {
                    UnloadPreview();
                }
            }
        }

        /// <summary>
        /// True only after HidePreviewArea, because PreparePreview always sets these two elements
        /// to Visible or Hidden.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return
                    ( formsHost.Visibility == Visibility.Collapsed ) &&
                    ( borderImageBk.Visibility == Visibility.Collapsed );
            }
        }

        #endregion Hide

        #region Unload

        /// <summary>
        /// Detaches the handler before unloading, so a repeated call finds null and does nothing.
        /// After Unload, the COM reference is released and PreviewHandlerManager's initializer is
        /// freed. Exceptions are logged, not thrown.
        /// </summary>
        private void UnloadPreview()
        {
            lock ( this )
            {
                if ( null != _previewHandler )
                {
                    MyDebug.WriteLine( "UnloadPreview" );

                    try
                    {
                        IPreviewHandler previewHandler = _previewHandler;
                        _previewHandler = null;

                        if ( this.IsPreviewingExcel )
                        {
                            // A crush in excell preview is avoided to lengthen the wait time in case of excell.
                            MyDebug.WriteLine( "Previewing Excel. Wait" );
                            // This 3000 ms sleep blocks the calling thread, which is the UI thread
                            // when the unload comes from the Closed handler.
                            Interop.Sleep( 3000 );
                        }

                        MyDebug.WriteLine( "●UnloadPreviewHandler" );

                        previewHandler.Unload();
                        Marshal.ReleaseComObject( previewHandler );

                        PreviewHandlerManager.ReleaseInitializer();
                    }
                    catch ( Exception e )
                    {
                        MyDebug.WriteLine( e );
                    }
                }
            }
        }

        private void PreviewWindow_Closed( object sender, EventArgs e )
        {
            UnloadPreview();
        }

        #endregion Unload

        #region Private method

        /// <summary>
        /// Does nothing until a handler is loaded. The new rect is the hosted control's current
        /// width and height at origin 0,0, relative to the window the handler was parented to.
        /// </summary>
        private void UpdatePreviewRect()
        {
            if ( null != _previewHandler )
            {
                RECT rect = GetPreviewRect();
                _previewHandler.SetRect( ref rect );
            }
        }

        private RECT GetPreviewRect()
        {
            return new RECT( new Rect( 0, 0, GetPreviewTargetControl().Width, GetPreviewTargetControl().Height ) );
        }

        #endregion Private method

        #region Public Property

        public string FileName
        {
            get
            {
                return this.fileNameText.Text;
            }

            set
            {
                this.fileNameText.Text = value;
            }
        }

        /// <summary>
        /// Set full path name
        /// </summary>
        /// <remarks>
        /// A preview handler requires it's file path not just name.
        /// </remarks>
        public string FilePath { get; set; }

        /// <summary>
        /// Set on_board_herf.filenameToolTip
        /// </summary>
        public string ToolTipPath
        {
            // A null or empty value removes the tooltip rather than showing an empty one.
            set
            {
                if ( false == string.IsNullOrEmpty( value ) )
                {
                    ToolTip tooltip = new ToolTip();
                    tooltip.Content = value;
                    this.fileNameText.ToolTip = tooltip;
                }
                else
                {
                    this.fileNameText.ToolTip = null;
                }
            }
        }

        /// <summary>
        /// Set on_board_herf.filenameIcon
        /// </summary>
        /// <param name="soruce"></param>
        public void SetImageSource( ImageSource soruce )
        {
            this.fileIconImage.Source = soruce;
        }

        public bool IsPreviewing { get; private set; }

        private bool IsPreviewingExcel { get; set; }

        #endregion Public Property
    }
}
