/*
 * Sets up the XAML-defined button bar and then fills in the Done button's caption and the tooltips
 * of the Done, back, forward, refresh, home, fullscreen and restore buttons from application
 * resources.
 */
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

            // FindResource throws for a missing key and the string casts throw for a non-string
            // resource; either failure skips the remaining assignments, leaving those buttons as
            // the XAML defines them, and is only logged.
            try
            {
                buttonDone.Content = (string)Application.Current.FindResource("BUTTON_DONE");
                buttonDone.ToolTip = (string)Application.Current.FindResource("BUTTON_DONE");
                buttonBack.ToolTip = Application.Current.FindResource("BUTTON_BACK");
                buttonNext.ToolTip = Application.Current.FindResource("BUTTON_FORWARD");
                buttonRefresh.ToolTip = Application.Current.FindResource("BUTTON_REFRESH");
                buttonHome.ToolTip = Application.Current.FindResource("BUTTON_HOME");
                buttonFullscreen.ToolTip = Application.Current.FindResource("BUTTON_FULLSCREEN");
                buttonExitscreen.ToolTip = Application.Current.FindResource("BUTTON_TOOLTIP_RESTORE");
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }
    }
}
