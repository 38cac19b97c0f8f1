/*
 * Settings panel for one clock. It has a name box, a time-zone list sorted by base UTC offset, and
 * a face picker that cycles through the faces and shows a preview image. After OK the caller reads
 * NameTextBOX, the selected TimeZoneInfo and the public _clockFaceNo. Next and Back change
 * _clockFaceNo and refresh the counter label and the preview together.
 */
namespace ClockGadget
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// ClockSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockSettingWindow : UserControl
    {
        /// <summary>
        /// Number of faces. It has to match the cases handled by showStyle and
        /// viewClockFaceSetting.
        /// </summary>
        public const int CLOCKFACE_COUNT = 4;

        /// <summary>
        /// Public so that the host can read the chosen face after OK. Next and Back keep it between
        /// 1 and CLOCKFACE_COUNT.
        /// </summary>
        public int _clockFaceNo;

        public ClockSettingWindow(string clockName, string currentZID, int clockFaceNo)
        {
            InitializeComponent();
            label1.Content += ":";
            label2.Content += ":";
            _clockFaceNo = clockFaceNo;
            var systemTimeZoneInfos = TimeZoneInfo.GetSystemTimeZones();
            // Zones are sorted by standard offset only, ignoring daylight saving. OrderBy is
            // stable, so zones with equal offsets keep the order GetSystemTimeZones returned.
            var sortedZones = from timeZoneInfo in systemTimeZoneInfos
                              orderby timeZoneInfo.BaseUtcOffset.TotalMinutes
                              select timeZoneInfo;
            timeZoneComboBox.DataContext = sortedZones;
            // Finds the position of the current zone id in the sorted list. If the id is absent,
            // the combo box is left with no selection.
            for (int i = 0; i < sortedZones.Count();i++) 
            {
                if (sortedZones.ElementAt(i).Id == currentZID)
                {
                    timeZoneComboBox.SelectedIndex = i;
                    break;
                }
            }
            // Counter text such as "2/4".
            label4.Content = _clockFaceNo.ToString() + "/" + CLOCKFACE_COUNT.ToString();
            NameTextBOX.Focus();
            NameTextBOX.Text = clockName;
            viewClockFaceSetting (_clockFaceNo);
        }

        /// <summary>
        /// Uses the same fallback as showStyle: any number other than 2, 3 or 4 previews face 1.
        /// </summary>
        public void viewClockFaceSetting(int clockFaceNo)
        {
            switch (clockFaceNo)
            {
                case 2:
                    clockPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ClockGadget;component/src/Clock2.png", UriKind.Relative));
                    break;
                case 3:
                    clockPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ClockGadget;component/src/Clock3.png", UriKind.Relative));
                    break;
                case 4:
                    clockPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ClockGadget;component/src/Clock4.png", UriKind.Relative));
                    break;
                default:
                    clockPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ClockGadget;component/src/Clock1.png", UriKind.Relative));
                    break;
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Wraps forward: from 4 the increment gives 5, which resets to 1.
            if ((++_clockFaceNo) > CLOCKFACE_COUNT)
            {
                _clockFaceNo = 1;
            }
            label4.Content = _clockFaceNo.ToString() + "/" + CLOCKFACE_COUNT.ToString();
            viewClockFaceSetting(_clockFaceNo);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Wraps backward: from 1 the decrement gives 0, which becomes CLOCKFACE_COUNT (4).
            if ((--_clockFaceNo) < 1)
            {
                _clockFaceNo = CLOCKFACE_COUNT;
            }
            label4.Content = _clockFaceNo.ToString() + "/" + CLOCKFACE_COUNT.ToString();
            viewClockFaceSetting(_clockFaceNo);
        }


    }
}
