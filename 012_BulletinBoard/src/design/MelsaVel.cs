/*
 * A Button with two bool dependency properties, IsCloseButton and IsActive, both false by default.
 * Each is exposed through a plain property wrapper. They are registered as attached properties, so
 * they can also be set on other elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace design {
	public class MelsaVel : Button
	{
		public static readonly DependencyProperty IsCloseButtonProperty
			= DependencyProperty.RegisterAttached("IsCloseButton", typeof(bool), typeof(MelsaVel), new PropertyMetadata((bool)false));

        public static readonly DependencyProperty IsActiveProperty
            = DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(MelsaVel), new PropertyMetadata((bool)false));

		public bool IsCloseButton
		{
			get { return (bool)GetValue(IsCloseButtonProperty); }
			set { SetValue( IsCloseButtonProperty, value ); }
		}

        public bool IsActive {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
