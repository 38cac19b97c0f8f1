/*
 * A toolbar panel of nine color buttons that sets the background of the board currently shown in
 * the owning BulletinBoardMain. The constructor styles each button through VegaSettings and hides
 * the first one when VegaSettings.IsVega is set. Clicks then forward a resource-style key to the
 * main window. The Done button removes the panel from the toolbar again.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
    /// <summary>
    /// BackgroundColorTool.xaml の相互作用ロジック
    /// </summary>
    public partial class BackgroundColorTool : UserControl
    {
        BulletinBoardMain _main;

        public BackgroundColorTool( BulletinBoardMain main )
        {
            _main = main;

            InitializeComponent();

            // Every button gets the same setup call here, including color_0, which may be
            // collapsed just below.
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_0);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_1);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_2);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_3);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_4);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_5);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_6);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_7);
            BulletinBoard.Vega.VegaSettings.SetupToolColorButton(color_8);
            if( BulletinBoard.Vega.VegaSettings.IsVega ) {
                this.color_0.Visibility = Visibility.Collapsed; // 利用禁止
            }
        }

        /// <summary>
        /// All nine buttons share this handler; the sender is matched by reference, so button
        /// color_N sends the key "bg_color_N". A sender that is none of these buttons does nothing.
        /// </summary>
        void colorButton_Click( object sender, RoutedEventArgs e ) {
            if( sender == color_0 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_0" );
            }
            else if( sender == color_1 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_1" );
            }
            else if( sender == color_2 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_2" );
            }
            else if( sender == color_3 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_3" );
            }
            else if( sender == color_4 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_4" );
            }
            else if( sender == color_5 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_5" );
            }
            else if( sender == color_6 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_6" );
            }
            else if( sender == color_7 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_7" );
            }
            else if( sender == color_8 ) {
                _main.SetCurrentBoardBackgroundColor( "bg_color_8" );
            }
        }

        /// <summary>
        /// Public so the main window can close the panel itself; the Done button uses the same
        /// path.
        /// </summary>
        public void CloseTool() {
            _main.HideToolOnToolbar( this );
        }

        private void buttonDone_Click( object sender, RoutedEventArgs e ) {
            CloseTool();
        }

    }
}
