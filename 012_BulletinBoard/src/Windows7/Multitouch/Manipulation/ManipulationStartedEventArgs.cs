using System.Drawing;
using System;

namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// マニピュレーションのプロセスが開始したときに発生するイベントの
    /// データを提供するクラスです。
    /// </summary>
    public class ManipulationStartedEventArgs : EventArgs
    {
        /// <summary>
        /// ManipulationStartedEventArgs クラスの新しいインスタンスを
        /// 初期化します。
        /// </summary>
        /// <param name="x">実数値を含む X 座標。</param>
        /// <param name="y">実数値を含む Y 座標。</param>
        public ManipulationStartedEventArgs(float x, float y)
        {
            // The start point is fixed at construction; the private setter keeps handlers from
            // moving it.
            this.Location = new PointF(x, y);
        }

        /// <summary>
        /// マニピュレーションの開始位置を取得または設定します。
        /// </summary>
        public PointF Location
        {
            // Float coordinates keep sub-pixel precision of the gesture start.
            get;
            private set;
        }
    }
}
