/*
 * A toggle button with a boolean IsNotify property that defaults to false. The property is
 * registered as an attached property but is read and written here as an ordinary instance
 * property, and onNortfySwitch simply sets it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Markup;


namespace design
{
    public class VeldeVio : ToggleButton
    {
        /// <summary>
        /// IsNotifyプロパティ
        /// </summary>
        public static readonly DependencyProperty IsNotifyProperty =
            DependencyProperty.RegisterAttached("IsNotify",typeof(bool), typeof(VeldeVio), new PropertyMetadata(false));

        public void onNortfySwitch(bool b)
        {
            IsNotify = b;
        }

        public bool IsNotify
        {
            get { return (bool)GetValue(IsNotifyProperty); }
            set { SetValue(IsNotifyProperty, value); }
        }
        
    }

}
