/*
 * A ToggleButton with an extra bool property, IsNotify, which defaults to false. The static
 * constructor registers it with the property system, and onNortfySwitch simply assigns it.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace design
{
    /// <summary>
    /// ボタンの横にNotify表示のAttachedProoertyを追加したToggleButton
    /// </summary>
    public class VeldeVio : ToggleButton
    {
        /// <summary>
        /// IsNotify 依存関係プロパティ識別子
        /// </summary>
        public static readonly DependencyProperty IsNotifyProperty;

        /// <summary>
        /// IsNotify 添付プロパティの取得
        /// </summary>
        public Boolean IsNotify
        {
            get { return (Boolean)GetValue(IsNotifyProperty); }
            set { SetValue(IsNotifyProperty, value); }
        }


        /// <summary>
        /// The static constructor runs before any instance exists, so IsNotifyProperty is
        /// registered before the IsNotify getter or setter can use it.
        /// </summary>
        static VeldeVio()
        {
            IsNotifyProperty =
            DependencyProperty.RegisterAttached(
                "IsNotify",
                typeof(bool),
                typeof(VeldeVio),
                new PropertyMetadata(false));
        }


        public void onNortfySwitch(bool b) {
            IsNotify = b; 
        }
    }
}
