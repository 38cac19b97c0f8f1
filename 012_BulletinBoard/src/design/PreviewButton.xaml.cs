/*
 * Toggle button exposing IsNotify, IsBlank and title as dependency properties, so XAML styles,
 * triggers and bindings can use them. Their defaults are false, false and the text "title".
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace design
{
    public partial class PreviewButton : ToggleButton
    {
        public static readonly DependencyProperty IsNotifyProperty =
            DependencyProperty.Register("IsNotify", typeof(bool), typeof(PreviewButton), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBlankProperty =
            DependencyProperty.Register("IsBlank", typeof(bool), typeof(PreviewButton), new PropertyMetadata(false));

        /// <summary>
        /// The registered name "title" matches the wrapper's name, which XAML needs to find the
        /// property.
        /// </summary>
        public static readonly DependencyProperty titleProperty =
            DependencyProperty.Register("title", typeof(string), typeof(PreviewButton), new PropertyMetadata("title"));

        /// <summary>
        /// Bindings and styles set the dependency property directly without this wrapper, so it
        /// must stay a plain GetValue/SetValue pass-through.
        /// </summary>
        public bool IsNotify
        {
            get
            {
                return (bool)GetValue(IsNotifyProperty);
            }
            set
            {
                SetValue(IsNotifyProperty, value);
            }
        }

        public bool IsBlank
        {
            get
            {
                return (bool)GetValue(IsBlankProperty);
            }
            set
            {
                SetValue(IsBlankProperty, value);
            }
        }
        public string title
        {
            get
            {
                return (string)GetValue(titleProperty);
            }
            set
            {
                SetValue(titleProperty, value);
            }
        }

        public PreviewButton()
        {
        

        }

    }
}
