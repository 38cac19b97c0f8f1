/*
 * Second analog face. It uses the same hand arithmetic as ClockStyle1 on its own layout.
 */
namespace ClockGadget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// ClockStyle2.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockStyle2 : UserControl, IClockStyle

    {
        public ClockStyle2()
        {
            InitializeComponent();
        }
        
        public void forwordHands(DateTime t, string n)
        {

            // For example, 9:45 gives the minute hand 270 degrees and the hour hand 270 + 22.5 =
            // 292.5. Each hand's second transform copies the angle.
            minuteHand.Angle = t.Minute * 6;
            minuteHand1.Angle = minuteHand.Angle;
            hourHand.Angle = t.Hour * 30 + t.Minute * 0.5;
            hourHand1.Angle = hourHand.Angle;

            if (ClockName.Text != n)
            {
                ClockName.Text = n;
            }
        }
    }
}
