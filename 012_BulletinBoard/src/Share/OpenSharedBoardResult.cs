namespace BulletinBoard.Share
{
    /// <summary>
    /// 共有ボード設定ウィンドウにおいて、共有ボードを開くボタンを押したときの結果を返す。
    /// </summary>
    class OpenSharedBoardResult
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="boardShareFileName"></param>
        public OpenSharedBoardResult(
            IBoardStorage storage,
            string boardShareFileName)
        {
            // Both values are fixed at construction and read by CreateSharedBoard.
            BoardStorage = storage;
            BoardShareFileName = boardShareFileName;
        }

        /// <summary>
        /// ストレージ。
        /// </summary>
        public IBoardStorage BoardStorage { get; private set; }

        /// <summary>
        /// .tbbsファイル名。
        /// </summary>
        public string BoardShareFileName { get; private set; }
    }
}
