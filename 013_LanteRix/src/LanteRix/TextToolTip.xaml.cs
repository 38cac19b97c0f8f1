/*
 * Attaches a left-aligned tooltip that wraps at 300 pixels to a target element. An empty text
 * attaches nothing, and text starting with "string:" in any letter case names a resource whose
 * string is shown instead.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanteRix
{
    /// <summary>
    /// TextToolTip.xaml の相互作用ロジック
    /// </summary>
    public partial class TextToolTip : Control
    {
        public TextToolTip(FrameworkElement target,string toolTip)
        {
            InitializeComponent();
            if (toolTip != "")
            {
                ToolTip tt = new ToolTip();
                TextBlock t = new TextBlock();
                // The length check keeps Substring in range; for example, "string:Msg" looks up
                // the resource key "Msg".
                if (toolTip.Length > 7 && string.Compare(toolTip.Substring(0, 7), "string:", true) == 0)
                {
                    toolTip = (string)FindResource(toolTip.Substring(7));
                }
                t.Text = toolTip;
                t.TextAlignment = TextAlignment.Left;
                t.MaxWidth = 300;
                t.TextWrapping = TextWrapping.Wrap;
                tt.Content = t;
                target.ToolTip = tt;
                // Keeps the tooltip open for 20000 ms.
                ToolTipService.SetShowDuration(target, 20000);
            }
        }
    }
}
