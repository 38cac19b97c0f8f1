/*
 * Digital clock face that shows the hour and minute as text together with the clock name.
 */
namespace ClockGadget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    /// <summary>
    /// ClockStyle3.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockStyle3 : UserControl, IClockStyle

    {
        public ClockStyle3()
        {
            InitializeComponent();
        }

        
        public void forwordHands(DateTime t, string n)
        {            
            // The hour is shown unpadded, from 0 to 23, while the minute goes through s2d.
            hour.Text = t.Hour.ToString();
            min.Text  = s2d(t.Minute);
            if (ClockName.Text != n)
            {
                ClockName.Text = n;
            }
        }

        /// <summary>
        /// Pads to two digits: 5 becomes "05" and 10 stays "10". Minutes from 0 to 59 always come
        /// out two characters long.
        /// </summary>
        string s2d(int num)
        {
            if (num > 9)
            {
                return num.ToString();
            }
            else
            {
                return "0"+num.ToString();
            }
        }

    }
}
