using System;
using System.Windows;
using System.Windows.Controls;
using Yahoo;

namespace EmbeddedBrowser
{
    public partial class ButtonsControl : UserControl
    {
        public ButtonsControl()
        {
            this.InitializeComponent();

            // The strings come from BrowserStrings.xaml, merged into this control's resources, or
            // else from the application's. FindResource throws on a missing key, and the Done
            // lines also throw if the resource is not a string. The first failure skips all later
            // assignments, which keep their XAML values.
            try
            {
                buttonDone.Content = (string)FindResource("BUTTON_DONE");
                buttonDone.ToolTip = (string)FindResource("BUTTON_DONE");
                buttonBack.ToolTip = FindResource("BUTTON_BACK");
                buttonNext.ToolTip = FindResource("BUTTON_FORWARD");
                buttonRefresh.ToolTip = FindResource("BUTTON_REFRESH");
                buttonHome.ToolTip = FindResource("BUTTON_HOME");
                buttonFullscreen.ToolTip = FindResource("BUTTON_FULLSCREEN");
                buttonExitscreen.ToolTip = FindResource("BUTTON_TOOLTIP_RESTORE");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }
    }
}
