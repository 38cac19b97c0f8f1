/*
 * Analog clock face that sets paired hour and minute hand rotations from a time and shows the
 * clock name.
 */
namespace ClockGadget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    /// <summary>
    /// ClockStyle1.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockStyle1 : UserControl, IClockStyle

    {
        public ClockStyle1()
        {
            InitializeComponent();
        }

        
        public void forwordHands(DateTime t, string n)
        {
            // 6 degrees per minute. The hour hand turns 30 degrees per hour plus half a degree per
            // minute, so 15:30 gives 450 + 15 = 465, the same position as 105.
            minuteHand.Angle = t.Minute * 6;
            minuteHand1.Angle = minuteHand.Angle;
            hourHand.Angle = t.Hour * 30 + t.Minute * 0.5;
            hourHand1.Angle = hourHand.Angle;
            // The name text is assigned only when it differs.
            if (ClockName.Text != n)
            {
                ClockName.Text = n;
            }

        }
    }
}
