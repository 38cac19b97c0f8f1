/*
 * Keeps a per-user copy of board data in step with a web server, driven by a Summary.xml that
 * holds a revision, the URL of the server's own Summary.xml and the URL of a data zip.
 * startUpdateS loops on a worker thread, calling startUpdate once a day. Each pass checks a
 * per-user registry flag and network availability, then reads the local summary (the user copy
 * first, else the one beside the default XML) and fetches the remote summary. When the revisions
 * differ, it downloads the zip to the temp folder, extracts it into a folder named after the new
 * revision, writes a new user Summary.xml and posts WebUpdated to the gadget's dispatcher. Access
 * and download logs go under the user path; errors go to the gadget's error log.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.IO;
using System.IO.Packaging;
using Microsoft.Win32;
using System.Windows.Threading;

using System.Web;

namespace LanteRix.Others
{
    class BoardWebUpdate
    {
        /// <summary>
        /// The download always lands on this name in the system temp folder and is deleted at the
        /// end of each pass.
        /// </summary>
        const string BOARDDATA_ZIP = "board.zip";
        const string FILENAME_ACCESSLOG = "LastServerAccess.log";
        const string FILENAME_DOWNLOADLOG = "BoardDataDownload.log";
        /// <summary>
        /// 24 × 60 × 60 × 1000 = 86,400,000 ms, one day between checks.
        /// </summary>
        const int UPDATESPAN = 86400000; // ms (24h)

        string _userPath;                  // %USERPROFILE%\Application Data
        string _userBoardDirectory;        // %USERPROFILE%\Application Data\GarlaLin
        string _defaultXmlPath;            // %ProgramFiles%\GarlaLin
        string _userBoardDirectoryTmp;     // %USERPROFILE%\Application Data\GarlaLinTmp


        bool hasWebAccess;

        global::RenlaNia.GarlaLin_Gadget _garlaLin;
        
        #region 内部構造体
        /// <summary>
        /// Values read from one Summary.xml. getSummaryData sets all three to "" before reading, so
        /// missing elements show up as empty strings rather than null.
        /// </summary>
        internal struct summaryData
        {
            internal string rev { get; set; }        // %USERPROFILE%\Application Data\GarlaLinの管理用リビジョン番号
            internal string sum_url { get; set; } // Summary.xmlのダウンロードURL
            internal string data_url { get; set; }

            public override string ToString()
            {
                return "REV [" + rev + "] SUM [" + sum_url + "] DATA [" + data_url + "]";
            }
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// Only the directory part of defaultXmlPath is kept. The user board directory is a fixed
        /// subfolder of userPath.
        /// </summary>
        public BoardWebUpdate(global::RenlaNia.GarlaLin_Gadget garlaLin, string userPath, string defaultXmlPath)
        {
            
            this._garlaLin = garlaLin;
            this._userPath = userPath;     // %USERPROFILE%\AppDataまでのパス
                                           // userPathは"D:\Users\UserName\AppData\Roaming" DOAかも
            this._userBoardDirectory = System.IO.Path.Combine(_userPath, @"GarlaLin"); // %USERPROFILE%\Application Data\GarlaLin
			this._defaultXmlPath = System.IO.Path.GetDirectoryName(defaultXmlPath);
        }

		/// <summary>
		/// Returns the user copy of Summary.xml if it exists, else the copy in the default XML
		/// directory if that exists, else "". startUpdate sees "" as a missing file and stops.
		/// </summary>
		string GetSummaryXmlPath()
		{
			string uSumXml;

			// user directory
			if (_userPath != null)
			{
				uSumXml = System.IO.Path.Combine(_userPath, @"GarlaLin/Summary.xml");
				if (File.Exists(uSumXml))
				{
					return uSumXml;
				}
			} 
			// inststaller directory
			string dSumXml = "";
			if (_defaultXmlPath != null)
			{
				string x = System.IO.Path.Combine(_defaultXmlPath, "Summary.xml");
				if (File.Exists(x))
				{
					dSumXml = x;
				}
			}
			return dSumXml;
		}

		#endregion
        #region 起動別スレッドで定時起動させるためのメソッド
        /// <summary>
        /// Thread body: run startUpdate, sleep a day, repeat. ThreadAbortException ends the loop
        /// silently. Any other exception escaping startUpdate is logged and also ends the loop, so
        /// this thread makes no further checks.
        /// </summary>
        public void startUpdateS()
        {
            try
            {
                while (true)
                {
                    startUpdate();
                    System.Threading.Thread.Sleep(UPDATESPAN); // UPDATESPAN間隔でアップデートをチェックする
                }
            }
            catch (System.Threading.ThreadAbortException) // do nothing 
            {
            }
            catch (Exception e)
            {
                _garlaLin.WriteErrorLog("startUpdateS", e);
            }
        }

        #endregion
        /// <summary>
        /// True only when the per-user NetworkUpdate value is the integer 1. A missing key or value
        /// gives 0. A value of another type makes the cast throw, which is caught and returns
        /// false.
        /// </summary>
        public static bool isUpdatable()
        {
            RegistryKey oRegistryKey = null;
            try
            {
                int checkStatus = 0;

                oRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard");  //BulletinBoardレジストリオープン
                if (oRegistryKey != null)
                {
                    checkStatus = (int)oRegistryKey.GetValue("NetworkUpdate", 0);
                    oRegistryKey.Close();
                }
                if (checkStatus == 1)
                    return true; //アップデートが可能なら真を返す
                else
                    return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (oRegistryKey != null)
                    oRegistryKey.Close();
            }
        }
        /// <summary>
        /// One update pass. If updating is disabled or no network interface is up, it returns at
        /// once without writing any log.
        /// </summary>
        public void startUpdate()
        {
            if (false == BoardWebUpdate.isUpdatable())
            {
                // アップデートが不可能なら
                return;
            }
            if (false == NetworkInterface.GetIsNetworkAvailable())
            {
                // ネットに繋がっていないなら
                return;
            }

            string tmpFilePath = "";
            string tmpRevFolder = "";

            try
            {
                string summaryXmlFilePathCache = this.GetSummaryXmlPath();
                if (!File.Exists(summaryXmlFilePathCache))
                {
                    return;
                }


                // ガジェットログファイル準備(%USERPROFILE%\AppData\Local\Solvimex\BulletinBoard\LastServerAccess.log)を開始
                // ネットワークからSummary.xmlをロード
                // %USERPROFILE%\Application Data\GarlaLin\Summary.xmlを使用してsummaryデータを作成
                summaryData defSummaryData = getSummaryData(summaryXmlFilePathCache,true);

                // The access log is overwritten (append false) at the start of each pass and later
                // lines are appended, so it holds only the latest attempt.
                string LastServerAccessLog = "URL:<" + defSummaryData.sum_url + ">\n" 
                                            + "Rev." + defSummaryData.rev;
                recordLog(Path.Combine(_userPath, FILENAME_ACCESSLOG), false, LastServerAccessLog);
                
                // %USERPROFILE%\Application Data\GarlaLin\Summary.xmlを使用してsummaryデータを作成
                // 更新用サーバからデータをロード
                // WEB先のSummaryを使って比較
                summaryData webSummaryData = getSummaryData(defSummaryData.sum_url, false);


                // Reaching this line means the remote summary was read with all three elements
                // non-empty; getSummaryData throws otherwise, which jumps to the catch below.
                recordLog(Path.Combine(_userPath, FILENAME_ACCESSLOG), true, "Result:Success");

                #region 更新チェック
                // This is plain string inequality, so a server revision that is older than the
                // local one also triggers a download.
                if (defSummaryData.rev != webSummaryData.rev)
                {
                    // %USERPROFILE%\AppData\Local\GarlaLinに新しいSummary.xmlと共に新しいアップデート用のデータを展開する
                    // 注意 クリア処理で%USERPROFILE%\AppData\Local\GarlaLinは入れ替わるので 入れ替わり対応実施

                    // サーバーのSummary.xml で得られるREVが
                    // アプリケーションデータフォルダのUserデータのREVから更新されてるかをチェック
                    // 初回起動時：  rev null      != rev 100
                    // 起動2回目以降 rev 20091130  != rev 20091115

                    #region アップデートファイルダウンロード( Data20091115.zipを仮のフォルダにダウンロード)

                    try
                    {
                        tmpFilePath = DataDownload(webSummaryData.data_url);
                    }
                    catch (System.Exception e)
                    {
						_garlaLin.WriteErrorLog("Failed the ZIP downloading. (" + webSummaryData.data_url + ")", e);
                        throw e;
                    }
                    #endregion
                    #region サイズチェック
                    // サイズチェック(対象ファイルが存在しない場合が多々あるようです。気おつけてください。)
                    long ZipSize = 0;
                    // If the size lookup fails, the error is only logged and ZipSize stays 0 in
                    // the download log.
                    if (tmpFilePath != "")
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(tmpFilePath);
                            ZipSize = fi.Length; // ファイル“サイズ”要らない気もするけど。
                        }
                        catch (System.Exception e)
                        {
                            this._garlaLin.WriteErrorLog("ZIP file size is NOT obtained", e);
                        }
                    #endregion

                    #region アップデートファイル展開
                        // ここから一時的に展開フォルダにファイルとSummary.xmlを展開実行
                        string revFolder = System.IO.Path.Combine(_userBoardDirectory, webSummaryData.rev);
                        // The server-supplied revision becomes a folder name. A value such as
                        // "..\x", or a rooted path, resolves outside the board directory and is
                        // rejected before anything is created.
                        if (!IsInsideDirectory(_userBoardDirectory, revFolder))
                        {
                            throw new Exception("Summary.xml has invalid revision (" + webSummaryData.rev + ")");
                        }
                        // tmpRevFolder is set only after validation, so the cleanup in the catch
                        // block can delete only this checked folder.
                        tmpRevFolder = revFolder;
                        // A folder left by an earlier pass with the same revision is reused, and
                        // the zip is extracted over it.
                        if (!System.IO.Directory.Exists(tmpRevFolder))
                        {
                            System.IO.Directory.CreateDirectory(tmpRevFolder);
                        }

                        try
                        {
                            ZIPBoardData.startUnZip(tmpRevFolder, tmpFilePath);
                        }
                        catch (System.Exception e)
                        {
							_garlaLin.WriteErrorLog("Failed the ZIP Extracting. (" + tmpFilePath + ")", e);
                            throw e;
                        }
                        #endregion
                        #region Summary.xmlを作成
                        // The user Summary.xml is written last, after extraction. A pass that
                        // fails earlier leaves the old summary and its revision in place, so the
                        // next pass tries again.
                        try
                        {
                            XmlDocument doc = this.creataSummaryDoc(webSummaryData);
                            // ここを通過した時点でDataファイル内に必要なものは全て揃っているはず
                            doc.Save(System.IO.Path.Combine(_userBoardDirectory, "Summary.xml"));
                        }
                        catch (System.Exception e)
                        {
                            this._garlaLin.WriteErrorLog("Failed the new summary.xml creating. ", e);
                            throw e;
                        }
                        #endregion

					    #region アップデート後記録
                        string lastDownloadInfo = "URL:<" + defSummaryData.sum_url + ">\n"
                                              + "Rev." + webSummaryData.rev + "\n"
                                              + "DataURL:<" + webSummaryData.data_url + ">\n"
                                              + " Extruct to <" + tmpRevFolder + ">\n"
                                              + "Zip_size:" + ZipSize.ToString() + "Byte";

                        // Unlike the access log, the download log is appended to, so it keeps a
                        // record of every successful update.
                        recordLog(Path.Combine(_userPath, FILENAME_DOWNLOADLOG), true, lastDownloadInfo);
                        #endregion

                        // startUpdate runs off the UI thread, so WebUpdated is queued onto the
                        // gadget's dispatcher instead of being called directly.
                        _garlaLin.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(_garlaLin.WebUpdated));
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any failure once the revision folder is known removes that folder, including a
                // folder that already existed before this pass.
                this._garlaLin.WriteErrorLog("Web Update Error", e);

                // フォルダが中途半端に残っているなら削除
                if (!string.IsNullOrEmpty(tmpRevFolder) && Directory.Exists(tmpRevFolder))
                {
                    Directory.Delete(tmpRevFolder, true);
                }
            }
            finally
            {
                // 一時ファイルを削除
                if (!string.IsNullOrEmpty(tmpFilePath) && File.Exists(tmpFilePath))
                {
                    // Runs on success and on failure, so the temp zip never outlives the pass.
                    File.Delete(tmpFilePath);
                }
            }
        }

        #region メソッド
        // pathがbaseDirの配下にあるかを判定
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // One separator is appended to the normalised base so that a sibling folder sharing
            // the prefix does not match. For example, base C:\A gives root C:\A\: C:\A\100
            // matches, but C:\AB\100 does not. Case is ignored. The base itself does not match, so
            // an empty revision is also rejected.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        //xmlファイルを作成する　Update時特に使用
        public XmlDocument creataSummaryDoc(summaryData summary)
        {
            // Builds SUM_INFO with REV, SUM_URL and DATA_URL children. The declaration is appended
            // before the root element so that it comes first in the document.
            try
            {
                //ヘッダ作成
                // <SUM_INFO>
                XmlDocument summaryDoc = new XmlDocument();
                XmlElement root = summaryDoc.CreateElement("SUM_INFO");
                summaryDoc.AppendChild(summaryDoc.CreateXmlDeclaration("1.0", "utf-8", null));

                // データ作成
                // <SUM_INFO><REV>  </REV></SUM_INFO>
                // <SUM_INFO><SUM_URL></SUM_URL></SUM_INFO>
                // <SUM_INFO><DATA_URL></DATA_URL></SUM_INFO>
                root.AppendChild(summaryDoc.CreateElement("REV"));
                root.AppendChild(summaryDoc.CreateElement("SUM_URL"));
                root.AppendChild(summaryDoc.CreateElement("DATA_URL"));

                // The indexer finds each child just appended by its element name.
                root["REV"].InnerText = summary.rev;
                root["SUM_URL"].InnerText = summary.sum_url;
                root["DATA_URL"].InnerText = summary.data_url;
                summaryDoc.AppendChild(root);
                return summaryDoc;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        // Summary.xmlからrev, sum_url, data_urlを入手
        public summaryData getSummaryData(string summaryXMLpath, bool allowEmptyElement)
        {
            // summaryXMLpath may be a local file or a URL, since XmlReader.Create accepts both. An
            // open failure appends a Failed result to the access log, goes to the error log and is
            // rethrown. Each REV, SUM_URL or DATA_URL element anywhere in the document is read,
            // and when one repeats the last value wins. With allowEmptyElement false, any of the
            // three still empty throws after being logged.
            summaryData data = default(summaryData);

            // 読み込みファイルの設定
            XmlReaderSettings xmlset = new XmlReaderSettings();
            xmlset.IgnoreComments = true;
            xmlset.IgnoreWhitespace = true;

            data.rev = "";
            data.sum_url = "";
            data.data_url = "";

            // summaryXMLpathを読み込む(情報を取得する)
            XmlReader xr;

            try
            {
                xr = System.Xml.XmlReader.Create(summaryXMLpath, xmlset);
            }
            catch (System.Exception e)
            {
				recordLog(Path.Combine(_userPath, FILENAME_ACCESSLOG), true, "Result:Failed " + e.Message);
				this._garlaLin.WriteErrorLog("Failed the Summary.xml loading. (" + summaryXMLpath + ")", e);
                throw e;
            }

            if (xr != null)
            {
                while (xr.Read()) // ここが原因でエラーが出ることがある
                {
                    if (xr.NodeType == XmlNodeType.Element && xr.Name == "REV")
                    {
                        data.rev = xr.ReadString();
                    }
                    if (xr.NodeType == XmlNodeType.Element && xr.Name == "SUM_URL")
                    {
                        data.sum_url = xr.ReadString();
                    }
                    if (xr.NodeType == XmlNodeType.Element && xr.Name == "DATA_URL")
                    {
                        data.data_url = xr.ReadString();
                    }
                }
                xr.Close();
            }

            if (!allowEmptyElement)
            { 
                // 要素が一つでも足りない場合、例外を出す
                if (data.rev == "" || data.sum_url == "" || data.data_url == "")
                {
                    string isStr = "Summary.xml has empty element(" + summaryXMLpath + ") (" + data.ToString() + ")\n";
                    this._garlaLin.WriteErrorLog(isStr, null);
                    recordLog(Path.Combine(_userPath, FILENAME_ACCESSLOG), true, "Result:Failed\nSummay.xml format error");
                    throw new Exception(isStr);
                }
            }
            return data;
        }

        // 起動毎に~/AppData/Local/Solvimex/BulletinBoard/BoardDataDownload.logに更新前URL, (ver旧), (ver新), URL(新), <URL(新)>のデータをDownload起点で追加していく

        // FilePath(data.zipのファイルパス)を渡してdata.zipをDLして、data.zipのファイルパスを帰す
        internal string DataDownload(string filePath)
        {

            // Downloads synchronously to the fixed temp name, replacing any earlier file, and
            // returns that path. On failure the partial file is deleted and the error rethrown.
            // new Uri throws, before the try, for a relative or malformed URL.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), BOARDDATA_ZIP);
            Uri fileUri = new Uri(filePath);

            try
            {
                System.Net.WebClient web = new WebClient();
                web.DownloadFile(fileUri, tempPath);
                return tempPath;
            } 
            catch (System.Exception e)
            {
                File.Delete(tempPath);
                throw e;
            }
        }
        #endregion

        #region 外部へのログ書き出し
        /// <summary>
        /// Creates the log folder if needed, then appends (postscript true) or overwrites the file
        /// in UTF-8. A non-empty record is framed by dashed lines and a timestamp and written as
        /// one line per "\n"-separated part: "URL:&lt;a&gt;\nRev.5" gives the lines "URL:&lt;a&gt;"
        /// and "Rev.5". Write errors inside the block are swallowed, but creating the folder or
        /// opening the file can still throw to the caller.
        /// </summary>
        static void recordLog(string logFilePath, bool postscript, string record)
        {
            // フォルダがなければ作る
            string dir = System.IO.Path.GetDirectoryName(logFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            using (StreamWriter swLogWriter = new StreamWriter(logFilePath, postscript, System.Text.Encoding.UTF8))
            {
                try
                {
                    if (!string.IsNullOrEmpty(record))
                    {
                        swLogWriter.WriteLine("-------------------------------------------");
                        swLogWriter.WriteLine(System.DateTime.Now.ToString());
						// i moves past each newline. A trailing "\n" brings i to record.Length and
						// ends the loop without writing an empty line.
						for (int i = 0; i < record.Length; )
						{
							// "\n"の検索
							int nlpos = record.IndexOf("\n", i);

							// 見つからない場合はすべて文字列がない場合はすべてを出力して終了
							if (nlpos < 0)
							{
								swLogWriter.WriteLine(record.Substring(i));
								break;
							}

							// 文字列まで出力
							System.Diagnostics.Debug.WriteLine(record.Substring(i, nlpos - i));
							swLogWriter.WriteLine(record.Substring(i, nlpos - i));

							i = nlpos + 1;

						}
                        swLogWriter.WriteLine("-------------------------------------------");
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return;
        }    // recordLog()

        #endregion
    }	// class


}
