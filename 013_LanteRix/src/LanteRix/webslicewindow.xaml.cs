/*
 * A window that hosts a browser window created by a helper executable found in the same folder as
 * the running assembly. The host is placed in row 1 of the root grid and is then driven by create,
 * reload and destroy calls.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Reflection;
using System.Windows.Controls;

namespace LanteRix
{
    /// <summary>
    /// Interaction logic for WebSliceWindow.xaml
    /// </summary>
    public partial class WebSliceWindow : Window
    {
        internal TosWebSliceHelper.BrowserWindowHost _host;

        public WebSliceWindow(int width,int height,String strUri)
        {
            this.InitializeComponent();
            // The window is made two pixels larger in each direction than the requested browser
            // size.
            this.Width  = width+2;
            this.Height = height + 2;

            //インストール先から取得
            String path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            path = Path.GetDirectoryName(path);
            path = Path.Combine(path, "TosWebSlice32.exe");

            _host = new TosWebSliceHelper.BrowserWindowHost(path);
            Grid.SetRow(_host,1);
            root.Children.Add(_host);

            _host.BrowserWindowHost_CreateWindow(width, height, strUri);
        }

        public void WebSliceWindow_Reload(int width, int height, String strUri)
        {
            // Resizing is allowed only while the size changes and the host reloads; the window is
            // left non-resizable afterward.
            ResizeMode = ResizeMode.CanResize;

            this.Width = width;
            this.Height = height;

            _host.BrowserWindowHost_Reload(width, height, strUri);
            ResizeMode = ResizeMode.NoResize;
        }

        public void WebSliceWindow_Destroy()
        {
            _host.BrowserWindowHost_Destroy();
        }

    }
}
