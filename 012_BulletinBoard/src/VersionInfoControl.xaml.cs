/*
 * Shows the version text from RegistryHelper.GetVersion, read once into a static field when the
 * class is first used and reused by every instance.
 */
using System.Windows.Controls;

namespace BulletinBoard
{
    /// <summary>
    /// VersionInfoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoControl : UserControl
    {
        private static string _version = RegistryHelper.GetVersion();

        public VersionInfoControl()
        {
            InitializeComponent();
            versionText.Text = _version;
        }
    }
}
