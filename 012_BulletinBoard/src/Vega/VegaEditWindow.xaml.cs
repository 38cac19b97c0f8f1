/*
 * Edit window spanning the primary and secondary displays, with the gadget's edit area placed over
 * the secondary one. ShowEditWindow sizes the window, hosts the gadget element and calls the
 * gadget's enter and leave edit hooks around a blocking ShowDialog. Afterwards it releases the
 * element. A press and release both outside the edit area close the window, as does the Done
 * button; closing also closes the software keyboard.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BulletinBoard.Gadget;

namespace BulletinBoard.Vega
{
    /// <summary>
    /// VegaEditWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VegaEditWindow : Window
    {
        /// <summary>
        /// Set on a press outside gridRoot. The release closes the window only if this is set and
        /// the release is also outside.
        /// </summary>
        bool _clickBackground;

        public VegaEditWindow()
        {
            InitializeComponent();

            Closing += new CancelEventHandler(VegaEditWindow_Closing);
            buttonDone.Click += new RoutedEventHandler(buttonDone_Click);
            rectBackground.MouseLeftButtonDown += new MouseButtonEventHandler(rectBackground_MouseLeftButtonDown);
            rectBackground.MouseLeftButtonUp += new MouseButtonEventHandler(rectBackground_MouseLeftButtonUp);
        }
        
        void VegaEditWindow_Closing(object sender, CancelEventArgs e)
        {
            SwKeyboard.Close();
        }

        void rectBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!WpfUtility.IsMouseOnElement(gridRoot, e))
            {
                // ペイントアプリにタッチして、
                // マウスをウィンドウ内に移動させてから離した時にウィンドウが閉じていたので、
                // MouseButtonの押下から離されるまでの間に、マウスが範囲外に在ったかを調べるようにした。
                _clickBackground = true;
            }
            else
            {
                _clickBackground = false;
            }
        }

        void rectBackground_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_clickBackground)
            {
                if (!WpfUtility.IsMouseOnElement(gridRoot, e))
                {
                    Close();
                }
                _clickBackground = false;
            }
            // Marked handled even when nothing closes, so the release does not route further.
            e.Handled = true;
        }

        void buttonDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void ShowEditWindow(Window owner, IGadgetKeyboardEdittable gadget, FrameworkElement gadgetElement, IInputElement focusedElement)
        {
            try
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.Manual;
                Rect secondaryRect = VegaSettings.SecondaryDisplayRect;
                Rect allRect = Rect.Union(VegaSettings.SecondaryDisplayRect, VegaSettings.PrimaryDisplayRect);
                Left = allRect.X;
                Top = allRect.Y;
                this.Width = allRect.Width;
                this.Height = allRect.Height;
                rectBackground.Width = allRect.Width;
                rectBackground.Height = allRect.Height;
                // The handler is added before ShowDialog, so it runs when the dialog loads. Focus
                // is restored only to an element inside this window. A focusedElement that is not
                // a DependencyObject throws into the catch and is logged.
                this.Loaded += (sender, e) =>
                {
                    try
                    {
                        if (this.IsAncestorOf((DependencyObject)focusedElement))
                        {
                            Keyboard.Focus(focusedElement);
                        }
                        else
                        {
                            MyDebug.WriteLine("Focused element is not decendent");
                        }
                    }
                    catch (Exception exc)
                    {
                        MyDebug.WriteLine(exc);
                    }
                };

                // gridRoot is placed relative to the union's origin. With primary (0, 0, 1920,
                // 1080) and secondary (1920, 0, 1280, 800), the window covers (0, 0, 3200, 1080)
                // and gridRoot sits at (1920, 0), 1280 by 800.
                Canvas.SetLeft(gridRoot, secondaryRect.X - allRect.X);
                Canvas.SetTop(gridRoot, secondaryRect.Y - allRect.Y);
                gridRoot.Width = secondaryRect.Width;
                gridRoot.Height = secondaryRect.Height;

                viewboxGadget.Child = gadgetElement;  // ガジェットの描画領域 大きさは画面の大きさをviewboxで割った大きさ
                
                gadget.OnEnterEditMode(this, gridRoot, canvasOption);
                // IsEditMode is static, so every caller sees it true only while this dialog is
                // open.
                IsEditMode = true;
                ShowDialog();
                IsEditMode = false;
                gadget.OnLeaveEditMode(this, gridRoot, canvasOption);
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine(exc);
            }
            finally
            {
                // Detaching in finally frees gadgetElement even after an error, since a WPF
                // element can have only one parent and may be hosted elsewhere next.
                viewboxGadget.Child = null; // Gridへの参照を解放する
            }
        }

        public static bool IsEditMode { get; set; }
    }
}
