/*
 * Analog clock face that swaps its colours between the two halves of the day and then sets the
 * hands as the other analog faces do.
 */
namespace ClockGadget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// ClockStyle4.xaml の相互作用ロジック
    /// </summary>
    public partial class ClockStyle4 : UserControl, IClockStyle

    {
        public ClockStyle4()
        {
            InitializeComponent();
        }
        
        public void forwordHands(DateTime t, string n)
        {
            // From 12:00 on, the border is black and the foreground white; before noon the colours
            // are reversed, so the face shows whether the time is morning or afternoon.
            if (t.Hour >= 12)
            {
               this.BorderBrush = System.Windows.Media.Brushes.Black;
               this.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.BorderBrush = System.Windows.Media.Brushes.White;
                this.Foreground = System.Windows.Media.Brushes.Black;
            }

            // Afternoon hours give angles above 360, for example 18:00 gives 540, which is the
            // same position as 180.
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
