using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace GettingStarted
{
    public class ToDoButton : Button
    {
        private const string ElementDeleteButton = "deleteButton";
        private const string ElementHeader = "header"; 

        /// <summary>
        /// These three flags default to false and register no change callbacks, so setting them
        /// runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty IsBlankProperty =
            DependencyProperty.Register("IsBlank", typeof(bool), typeof(ToDoButton), new PropertyMetadata(false));
        public static readonly DependencyProperty IsTosProperty =
            DependencyProperty.Register("IsTos", typeof(bool), typeof(ToDoButton), new PropertyMetadata(false));
        public static readonly DependencyProperty IsEditProperty =
            DependencyProperty.Register("IsEdit", typeof(bool), typeof(ToDoButton), new PropertyMetadata(false));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ToDoButton), new PropertyMetadata(""));
        
        public bool IsBlank
        {
            get { return (bool)GetValue(IsBlankProperty); }
            set { SetValue(IsBlankProperty, value); }
        }

        public bool IsTos
        {
            get { return (bool)GetValue(IsTosProperty); }
            set { SetValue(IsTosProperty, value); }
        }

        public bool IsEdit
        {
            get { return (bool)GetValue(IsEditProperty); }
            set { SetValue(IsEditProperty, value); }
        }

        public string Header
        {
            get
            {
                // When the template has the TextBox, its current text is returned; before the
                // template is applied GetTemplateChild returns null and the stored property value
                // is used instead.
                TextBox headertxt = GetTemplateChild(ElementHeader) as TextBox;
                if (headertxt != null)
                {
                    return headertxt.Text;
                }
                return (string)GetValue(HeaderProperty);
            }
            set
            {
                // Once the template is applied, a set goes only to the TextBox and HeaderProperty
                // keeps its older value, so GetValue(HeaderProperty) and anything bound to it do
                // not see the change.
                TextBox headertxt = GetTemplateChild(ElementHeader) as TextBox;
                if (headertxt != null)
                {
                    headertxt.Text = value;
                }
                else
                {
                    SetValue(HeaderProperty, value);
                }
            }
        }

        private RoutedEventHandler _deleteBtnClick;

        public event RoutedEventHandler DeleteBtnClick
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // do not overwrite each other's handler list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _deleteBtnClick += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _deleteBtnClick -= value; }
        }

        private RoutedEventHandler _headerGotFocus;

        public event RoutedEventHandler HeaderGotFocus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _headerGotFocus += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _headerGotFocus -= value; }
        }

        private RoutedEventHandler _headerLostFocus;

        public event RoutedEventHandler HeaderLostFocus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _headerLostFocus += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _headerLostFocus -= value; }
        }

        public override void OnApplyTemplate()
        {

            //Deleteボタンに対するEventHanderの設定
            Button deletebutton = GetTemplateChild(ElementDeleteButton) as Button;
            // A template without these named parts is accepted: the missing part is simply not
            // hooked, and its event never fires.
            if (deletebutton != null)
            {
                deletebutton.Click += new RoutedEventHandler(deleteButton_clicked);
            }

            //テキストボックスに対するEventHanderの設定
            TextBox headertxt = GetTemplateChild(ElementHeader) as TextBox;
            if (headertxt != null)
            {
                headertxt.GotFocus += new RoutedEventHandler(header_gotFocus);
                headertxt.LostFocus += new RoutedEventHandler(header_lostFocus);
            }

        }

        // Deleteボタンが押されたことをイベントで通知する
        private void deleteButton_clicked(object sender, RoutedEventArgs e)
        {
            if (_deleteBtnClick != null)
            {
                // A fresh RoutedEventArgs with no RoutedEvent is passed, so the original click's
                // arguments and source are not forwarded to subscribers.
                _deleteBtnClick(this, new RoutedEventArgs());
            }
        }

        private void header_gotFocus(object sender, RoutedEventArgs e)
        {
            if (_headerGotFocus != null)
            {
                _headerGotFocus(this, new RoutedEventArgs());
            }

        }
        private void header_lostFocus(object sender, RoutedEventArgs e)
        {
            if (_headerLostFocus != null)
            {
                TextBox head = GetTemplateChild(ElementHeader) as TextBox;
                _headerLostFocus(this, new RoutedEventArgs());
            }
        }
    }
}
