/*
 * Provides a modal window that edits one set of gadget properties: content text, image file,
 * launch item and parameters in 32- and 64-bit forms, tooltip, and a fill-background flag. Callers
 * fill a Data struct, pass it to the constructor with flags that choose which sections show, and
 * then call Do, which shows the window and copies the fields back into the caller's struct only
 * after OK. The OK button also hands a fresh Data to the NotifyChanged callback before closing, so
 * the callback sees the values before Do returns. Preset buttons and file drops fill the launch
 * and image fields directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace LanteRix
{
    /// <summary>
    /// GlobalPropertyDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class GlobalPropertyDialog : Window 
    {
        #region NotifyChanged
        /// <summary>
        /// A callback the owner supplies, so it learns of values accepted with OK while the dialog
        /// is still open.
        /// </summary>
        public interface NotifyChanged
        {
            void Changed(Data data);
        }
        #endregion
        
        #region Data
        /// <summary>
        /// Data is a struct, so the constructor and the OK button work on copies; callers get
        /// results only through Do's ref parameter or through the callback.
        /// </summary>
        public struct Data
        {
            public String content;
            public String imagefile;
            public String launchitem;
            public String parameters;
            public String launchitem64;
            public String parameters64;
            public String tooltip;
            public bool fillbackground;
        }
        #endregion

        NotifyChanged _notify;

        public GlobalPropertyDialog(NotifyChanged notify, Data obj,
            bool withToolTip, bool withLaunchItem, bool withImageFile, bool withBackground)
        {
            InitializeComponent();

            // Hidden sections are still filled, so their values pass unchanged through Do.
            textContent.Text = obj.content;
            textImageFile.Text = obj.imagefile;
            textLaunchItem.Text = obj.launchitem;
            textParameters.Text = obj.parameters;
            textLaunchItem64.Text = obj.launchitem64;
            textParameters64.Text = obj.parameters64;
            textToolTip.Text = obj.tooltip;
            checkFillBackground.IsChecked = obj.fillbackground;

            gridToolTip.Visibility = withToolTip ? Visibility.Visible : Visibility.Collapsed;
            gridLaunchItem.Visibility = withLaunchItem ? Visibility.Visible : Visibility.Collapsed;
            // The 64-bit launch section has no flag of its own and follows the launch item flag.
            gridLaunchItem64.Visibility = gridLaunchItem.Visibility;
            gridImageFile.Visibility = withImageFile ? Visibility.Visible : Visibility.Collapsed;
            gridFillBackground.Visibility = withBackground ? Visibility.Visible : Visibility.Collapsed;

            _notify = notify;
        }

        /// <summary>
        /// Copies the fields into data only when the dialog was closed with OK.
        /// </summary>
        public void Do(ref Data data)
        {
            if (this.ShowDialog() != true)
                return;
            data.content = textContent.Text;
            data.imagefile = textImageFile.Text;
            data.launchitem = textLaunchItem.Text;
            data.parameters = textParameters.Text;
            data.launchitem64 = textLaunchItem64.Text;
            data.parameters64 = textParameters64.Text;
            data.tooltip = textToolTip.Text;
            // IsChecked is nullable; an indeterminate state counts as false.
            data.fillbackground = checkFillBackground.IsChecked == true;
        }

        /// <summary>
        /// Lets the caller replace the checkbox caption, so each gadget using the dialog can label
        /// the flag for itself.
        /// </summary>
        public void SetTextFillBackground(string str)
        {
            checkFillBackground.Content = str;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // The local struct must be fully assigned before it is passed, so all eight fields are
            // set; a new Data field needs a line here or the code will not compile.
            Data data;
            data.content = textContent.Text;
            data.imagefile = textImageFile.Text;
            data.launchitem = textLaunchItem.Text;
            data.parameters = textParameters.Text;
            data.launchitem64 = textLaunchItem64.Text;
            data.parameters64 = textParameters64.Text;
            data.tooltip = textToolTip.Text;
            data.fillbackground = checkFillBackground.IsChecked == true;

            // Changed runs first; setting DialogResult then closes the window and makes ShowDialog
            // in Do return true.
            _notify.Changed(data);
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void textContent_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textLaunchItem_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textLaunchItem64_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textImageFile_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Dropped(object sender, DragEventArgs e)
        {
        }

        private void textParameters_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textParameters64_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void buttonConnectINET_Click(object sender, RoutedEventArgs e)
        {
            // Preset buttons overwrite only the 32-bit launch item and parameters, leaving the
            // 64-bit fields as they were.
            textLaunchItem.Text = "rundll32.exe";
            textParameters.Text = "xwizards.dll RunWizard {7071ECE0-663B-4bc1-A1FA-B97F3B917C55}";
        }

        private void buttonDiscoverWin7_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "http://DiscoverWindows7/";
            textParameters.Text = "";
        }

        private void buttonPersonalize_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "control.exe";
            textParameters.Text = "/name Microsoft.Personalization";
        }

        private void buttonNetworkCenter_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "control.exe";
            textParameters.Text = "/name Microsoft.NetworkCenter";
        }

        private void buttonSecurityCenter_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "control.exe";
            textParameters.Text = "/name Microsoft.SecurityCenter";
        }


        private void buttonMobilityCenter_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "control.exe";
            textParameters.Text = "/name Microsoft.MobilityCenter";
            // This preset also replaces the image field, here with a bare name instead of a file
            // path.
            textImageFile.Text = "mobility";

        }

        private void buttonWelcomeCenter_Click(object sender, RoutedEventArgs e)
        {
            textLaunchItem.Text = "control.exe";
            textParameters.Text = "/name Microsoft.WelcomeCenter";
            textImageFile.Text = "welcome";

        }

        private void button8_Click(object sender, RoutedEventArgs e)
        {
            // Sets the launch item to a bare word, clears the parameters and sets an image name in
            // one step.
            textLaunchItem.Text = "support";
            textParameters.Text = "";
            textImageFile.Text = "web01";
        }
        
        private void Label_Drop(object sender, System.Windows.DragEventArgs e)
        {
            IDataObject data = e.Data;
            string[] strings = data.GetData(DataFormats.FileDrop) as string[];

            // Only the first dropped file is used. Its path goes through
            // Functions.ConvertWithProgramFilesToEnv before it is stored.
            if (strings != null && strings[0] != null)
            {
                string path = Functions.ConvertWithProgramFilesToEnv(strings[0]);
                textImageFile.Text = path;
            }
        }

        /// <summary>
        /// Same as Label_Drop, but fills the 32-bit launch item.
        /// </summary>
        private void Label_Drop_1(object sender, System.Windows.DragEventArgs e)
        {
            IDataObject data = e.Data;
            string[] strings = data.GetData(DataFormats.FileDrop) as string[];

            if (strings != null && strings[0] != null)
            {
                string path = Functions.ConvertWithProgramFilesToEnv(strings[0]);
                textLaunchItem.Text = path;
            }
        }

        /// <summary>
        /// Same as Label_Drop, but fills the 64-bit launch item.
        /// </summary>
        private void Label_Drop_2(object sender, System.Windows.DragEventArgs e)
        {
            IDataObject data = e.Data;
            string[] strings = data.GetData(DataFormats.FileDrop) as string[];

            if (strings != null && strings[0] != null)
            {
                string path = Functions.ConvertWithProgramFilesToEnv(strings[0]);
                textLaunchItem64.Text = path;
            }
        }
   }
}
