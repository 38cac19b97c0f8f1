/*
 * Button with an extra bool dependency property, IsNotify, defaulting to false, which XAML styles,
 * triggers and bindings can use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace design {
	public class StickyNotes : System.Windows.Controls.Button {
	    public bool IsNotify {
	        get { return (bool)GetValue(IsNotifyProperty); }
	        set { SetValue(IsNotifyProperty, value); }
	        }
	    public static readonly DependencyProperty IsNotifyProperty =
	        DependencyProperty.Register("IsNotify", typeof(bool), typeof(StickyNotes), new
	            PropertyMetadata(false));
	    }//class
	}//namespace
