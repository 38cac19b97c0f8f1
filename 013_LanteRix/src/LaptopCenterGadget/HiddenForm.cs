/*
 * An invisible Windows Forms window that receives window messages on behalf of a
 * LaptopCenterGadget. Start creates its handle without showing the form. WndProc hands each
 * message whose id matches an icon's registered message to that icon's OnMessage.
 * RegisterWindowMessage is the user32 call that supplies such ids.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LaptopCenterGadget
{
    /// <summary>
    /// 見えないFormクラス
    /// </summary>
    public class HiddenForm : Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// RegisterWindowMessageAPI関数の登録
        /// </summary>
        /// <param name="message"> 登録するメッセージ </param>
        /// <returns> 返されたメッセージの値 </returns>
        [DllImport("user32.dll")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// リソースを使用しているすべてのクリーンアップを実行します。
        /// </summary>
        /// <param name="disposing">マネージド リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "HiddenForm";
        }

        #endregion

        public HiddenForm(LaptopCenterGadget lcg)
        {
            InitializeComponent();
             laptopcenter = lcg;
            // Set after InitializeComponent so that it replaces the designer's title.
            this.Text = "SolvimexLaptopCenterHiddenWindow";
        }
        LaptopCenterGadget laptopcenter;

        public void Start()
        {
            //HWNDを作成する
            CreateHandle();
        }

        /// <summary>
        /// ウィンドウプロシージャ
        /// </summary>
        /// <param name="m"> 受け取ったメッセージの構造体</param>
        protected override void WndProc(ref Message m)
        {
            // Every matching icon receives the message, not just the first one, and each message
            // still reaches base.WndProc afterward.
            foreach(LaptopCenterGadget.IconInstance icon in laptopcenter.icons)
            {
                // An id of 0, which is what RegisterWindowMessage returns on failure, is skipped,
                // so an icon without a registered message never matches.
                if (icon.windowmessage != 0 && m.Msg == icon.windowmessage)
                {
                    icon.icon.OnMessage( m.WParam, m.LParam );
                }
            }
            //基本クラスのメソッドを呼び出す
            base.WndProc(ref m);
        }
    }
}
