/*
 * Keeps the board data under the user's GarlaLin folder current by polling a web summary file and
 * installing a new data package when its revision changes. startUpdateS is a long-running loop.
 * While the registry switches allow updates, it finds the active Summary.xml, sleeps until the
 * next request time held by UpdateInfo, runs one startUpdate pass and saves the outcome.
 * startUpdate downloads the remote summary and checks optional RSA signatures over MD5 hashes. It
 * then downloads the ZIP to a fixed temp file, extracts it into a folder named after the new
 * revision, saves the new summary and posts WebUpdated to the target's dispatcher. All progress
 * goes to a log file named by the static _logPath.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace LanteRix.Others
{
    class BoardWebUpdate
    {
        #region constants
        /// <summary>
        /// ZIP
        /// </summary>
        private const string BOARDDATA_ZIP = "board.zip";
        /// <summary>
        /// Download log
        /// </summary>
        private const string FILENAME_DOWNLOADLOG = "BoardDataDownload.log";
        /// <summary>
        /// UpInfo
        /// </summary>
        private const string UPDATEINFO_XML = "UpInfo.xml";
        #endregion

        
        /// <summary>
        /// log
        /// </summary>
        internal static string _logPath { get; set; }
        #region private fields
        //Path
        private string _userPath;
        /// <summary>
        /// GarlaLin folder under the user path, created by the constructor. It holds Summary.xml,
        /// UpInfo.xml and one extraction folder per revision.
        /// </summary>
        private string _userBoardDirectory;        
        /// <summary>
        /// Holds the directory of the default summary file, not the file itself. GetSummaryXmlPath
        /// appends Summary.xml to it.
        /// </summary>
        private string _defaultXmlPath;
        private string _userBoardDirectoryTmp;
        /// <summary>
        /// GetSummaryXmlPath sets this to the summary it chose, or to an empty string when none
        /// exists. startUpdate sets it to the new summary it saves.
        /// </summary>
        private string _currentSummaryPath;
        /// <summary>
        /// Handed to UpdateInfo together with the current summary path on each loop iteration.
        /// </summary>
        private string _upInfoXMLPath;
        //Web access flag
        private bool hasWebAccess;

        //RenlaNia
        private IWebUpdateTarget _garlaLin;
        #endregion

        #region init
        /// <summary>
        /// Call when TBoardGadget is initialized
        /// </summary>
        /// <param name="garlaLin"></param>
        /// <param name="userPath"></param>
        /// <param name="defaultXmlPath"></param>
        public BoardWebUpdate(IWebUpdateTarget garlaLin, string userPath, string defaultXmlPath)
        {
            //TBoardGadget
            _garlaLin = garlaLin;

            //Path
            _userPath = userPath;
            // _logPath is static, so the most recently constructed instance decides which log file
            // every instance writes to.
            _logPath = Path.Combine(_userPath, FILENAME_DOWNLOADLOG);
            _userBoardDirectory = Path.Combine(_userPath, "GarlaLin");
            // Created up front so the UpInfo.xml path and later revision folders always have an
            // existing parent.
            if (!Directory.Exists(_userBoardDirectory))
            {
                Directory.CreateDirectory(_userBoardDirectory);
            }

            _upInfoXMLPath = Path.Combine(_userBoardDirectory, UPDATEINFO_XML);
            _defaultXmlPath = Path.GetDirectoryName(defaultXmlPath);
        }
        /// <summary>
        /// get billetinbbard's own summary.xml's path
        /// </summary>
        /// <returns></returns>
        private string GetSummaryXmlPath()
        {
            // Reset first so that a failed lookup leaves an empty string rather than a path left
            // over from an earlier call.
            _currentSummaryPath = "";
            string userXmlPath;
            if (_userPath != null)
            {
                // The user's copy wins over the default one. Once an update has saved
                // GarlaLin\Summary.xml, later passes read the revision and URLs from it.
                userXmlPath = Path.Combine(_userPath, @"GarlaLin\Summary.xml");
                if (File.Exists(userXmlPath))
                {
                    _currentSummaryPath = userXmlPath;
                    return userXmlPath;
                }
            }

            string defaultXmlPath = "";
            if (_defaultXmlPath != null)
            {
                string path = Path.Combine(_defaultXmlPath, "Summary.xml");
                if (File.Exists(path))
                {
                    _currentSummaryPath = path;
                    defaultXmlPath = path;
                }
            }
            // Empty when neither file exists. startUpdateS then returns, because File.Exists on an
            // empty path is false.
            return defaultXmlPath;
        }
        #endregion

        #region update function
        /// <summary>
        /// start web upadte thread function
        /// </summary>
        public void startUpdateS()
        {
            try
            {
        
                // The registry switches are re-read before every pass. A summary with
                // CONTINUE=false clears AllowBoardUpdate through disableUpdate, so the loop ends
                // at the next check.
                while (isTBoardUpdatable())
                {
                    string currentSummaryPath = GetSummaryXmlPath();
                    if (!File.Exists(currentSummaryPath)) // The default or user path doesn't have <Summary.xml>.
                        return;

                    UpdateInfo updateInfo = new UpdateInfo(currentSummaryPath, _upInfoXMLPath);

                    // When the next request time has already passed, the pass runs at once without
                    // sleeping.
                    int judge = DateTime.Compare(DateTime.Now, updateInfo.nextRequestDay);
                    if (judge < 0)
                    {
                        TimeSpan sleepSpan = updateInfo.nextRequestDay - DateTime.Now;
                        recordLog(_logPath, "SleepSpan: " + sleepSpan.Days + "Days " + sleepSpan.Hours + "Hours " + sleepSpan.Minutes + "Minutes " + sleepSpan.Seconds + "Seconds");
                        // Short sleep divides the wait by 3600, which turns hours into seconds.
                        // For example, a wait of 2 days (172800 s) becomes 48 s.
                        if (isShortSleep())
                        {
                            double seconds = sleepSpan.TotalSeconds;
                            sleepSpan = TimeSpan.FromSeconds(seconds / (3600));
                            recordLog(_logPath, "SleepSpan(reduced): " + sleepSpan.Days + "Days " + sleepSpan.Hours + "Hours " + sleepSpan.Minutes + "Minutes " + sleepSpan.Seconds + "Seconds");
                        }

                        // Blocks this thread for the whole span. The registry switches are not
                        // checked again until it wakes.
                        Thread.Sleep(sleepSpan);

                        recordLog(_logPath, "Wake up.");
                    }

                    string newSummaryXmlPath = "";
                    // newSummaryXmlPath is filled only when new data was extracted and saved;
                    // otherwise it stays empty.
                    UpdateResult result = startUpdate(currentSummaryPath, ref newSummaryXmlPath);

                    recordLog(_logPath, "WebUpdate Result: " + result);

                    // Each result changes the schedule in its own way before it is saved. The next
                    // iteration builds a fresh UpdateInfo from the files.
                    if (result == UpdateResult.SuccessUpdated)
                    {
                        updateInfo.setSuccessUpdate(newSummaryXmlPath);
                    }
                    else if (result == UpdateResult.SuccessNoUpdate)
                    {
                        updateInfo.setSuccessNoUpdate();
                    }
                    else if (result == UpdateResult.Fail)
                    {
                        updateInfo.setFailedUpdate();
                    }
                    updateInfo.save();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                _garlaLin.WriteErrorLog("startUpdateS", ex);
            }
        }
        /// <summary>
        /// SOLVIMEX Board Web Updateが更新可能か判定する
        /// Whether TBoard is updatable.
        /// </summary>
        /// <returns></returns>
        public static bool isTBoardUpdatable()
        {
            // Both NetworkUpdate and AllowBoardUpdate must equal 1 under the current user's key. A
            // missing key or value counts as 0.
            bool isUpdatable = BoardWebUpdate.isUpdatable();

            if (isUpdatable == false)
                return false;

            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                int allowBoardUpdate = 0;

                regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard");
                if (regkey != null)
                {
                    // A value stored as something other than a 32-bit integer makes the cast
                    // throw, and the catch treats that as not updatable.
                    allowBoardUpdate = (int)regkey.GetValue("AllowBoardUpdate", 0);
                    regkey.Close();
                }

                if (allowBoardUpdate != 1)
                {
                    isUpdatable = false;
                }
            }
            catch
            {
                isUpdatable = false;
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

            return isUpdatable;
        }
        /// <summary>
        /// BoardWebUpdateをShortSleepで動かすか判定する
        /// Whether TBoard sleeps short or not
        /// </summary>
        /// <returns></returns>
        public static bool isShortSleep()
        {
            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                int shortSleep = 0;
                regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard");
                if (regkey != null)
                {
                    shortSleep = (int)regkey.GetValue("ShortSleep", 0);
                    regkey.Close();
                }

                // Only the exact value 1 turns short sleep on. Any other number, a missing value
                // or a read error keeps the normal wait.
                if (shortSleep == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }
        }
        /// <summary>
        /// whether board web update is possible
        /// </summary>
        /// <returns></returns>
        public static bool isUpdatable()
        {
            // Master switch read from NetworkUpdate. isTBoardUpdatable checks it before it looks
            // at AllowBoardUpdate.
            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                //デフォルトは0:Updateしない
                int NetworkUpdate = 0;
                regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard");
                if (regkey != null)
                {
                    NetworkUpdate = (int)regkey.GetValue("NetworkUpdate", 0);
                    regkey.Close();
                }

                if (NetworkUpdate == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }
        }
        /// <summary>
        /// disable "SOLVIMEX Board Web Update"
        /// </summary>
        public static void disableUpdate()
        {
            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                // Opened for writing. When the key does not exist, OpenSubKey returns null and
                // nothing is created or written.
                regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard", true);
                if (regkey != null)
                {
                    // Clearing AllowBoardUpdate makes isTBoardUpdatable return false, which stops
                    // the startUpdateS loop. NetworkUpdate is left unchanged.
                    regkey.SetValue("AllowBoardUpdate", 0);
                }
            }
            catch { }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

        }
        /// <summary>
        /// the code of update result
        /// </summary>
        public enum UpdateResult
        {
            /// <summary>
            /// SuccessUpdated means new data was extracted and saved. SuccessNoUpdate means the
            /// revision is unchanged or updates were switched off. Fail covers network, download,
            /// signature and file errors.
            /// </summary>
            SuccessUpdated, SuccessNoUpdate, Fail
        }
        /// <summary>
        /// Web Update
        /// </summary>
        /// <param name="summaryXmlPath"></param>
        /// <param name="newSummaryXmlPath"></param>
        /// <returns></returns>
        public UpdateResult startUpdate(string summaryXmlPath, ref string newSummaryXmlPath)
        {
            // Checked before any file or web access, so an offline machine fails the pass without
            // further work.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                recordLog(_logPath, "Fail network access.");
                return UpdateResult.Fail;
            }

            string zipPath = "";
            string zipExctructPathOnTemp = "";
            try
            {
                XmlDocument currentXmlDocument = new XmlDocument();
                // A missing or malformed local summary throws here and ends in the outer catch as
                // Fail.
                currentXmlDocument.Load(summaryXmlPath);

                //入手元URL
                string SUM_URL = OperateXMLDoc.getValuefromXML(currentXmlDocument, "SUM_URL", "");
                //リビジョン
                string REV = OperateXMLDoc.getValuefromXML(currentXmlDocument, "REV", "");

                //入手元URLからSummary.xmlをダウンロード
                byte[] fileByteList = downloadSummary(SUM_URL);
                // downloadSummary swallows every web error and returns null, so null is the only
                // sign of a failed download.
                if (fileByteList == null)
                {
                    recordLog(_logPath, "Can't download summary.xml: " + SUM_URL);
                    return UpdateResult.Fail;
                }

                //署名チェック対象データのダウンロードと署名チェック
                //Summary.xmlの署名ファイルURLから署名データを取得
                string sumSignUrl = OperateXMLDoc.getValuefromXML(currentXmlDocument, "SUM_URL_SIGN", "");
                // The check runs only when the local summary names SUM_URL_SIGN. Without it, the
                // downloaded summary is used as it is.
                if (!string.IsNullOrEmpty(sumSignUrl))
                {
                    //署名ファイルから署名データを取得
                    byte[] sumSignatureData = getHashFromWebFile(sumSignUrl);

                    // An empty signature file makes getHashFromWebFile return null, and the verify
                    // call then throws instead of returning false. The outer catch turns that into
                    // Fail.
                    bool verifySumSign = checksignature(fileByteList, sumSignatureData);
                    if (!verifySumSign)
                    {
                        recordLog(_logPath, "The sigunature is not corresponding: " + sumSignUrl);
                        return UpdateResult.Fail;
                    }
                }


                // The stream stays open through the whole block so the same downloaded bytes can
                // be parsed again and saved as the new Summary.xml.
                using (MemoryStream sumStream = new MemoryStream(fileByteList))
                {
                    XmlDocument newXmlDocument = new XmlDocument();
                    newXmlDocument.Load(sumStream);

                    //継続フラグ
                    string isContinue = OperateXMLDoc.getValuefromXML(newXmlDocument, "CONTINUE", "True");
                    // Lower-cased with a fixed culture, so "False" and "FALSE" also switch updates
                    // off. A missing tag defaults to True.
                    if (isContinue.ToLower(Functions.enUSCulture) == "false")
                    {
                        disableUpdate();

                        recordLog(_logPath, "SOLVIMEX Board Web Update is disabled by Continue tag of summary.xml: " + SUM_URL);

                        // Reported as success so the schedule moves on. The cleared
                        // AllowBoardUpdate then stops the loop.
                        return UpdateResult.SuccessNoUpdate;
                    }

                    string newRev = OperateXMLDoc.getValuefromXML(newXmlDocument, "REV", "");
                    if (string.IsNullOrEmpty(newRev))
                    {
                        recordLog(_logPath, "Cann't get Rev no in summary.xml " + SUM_URL);
                        return UpdateResult.Fail;
                    }
                    // Plain string equality: any difference, including an older revision, counts
                    // as new data.
                    if (REV == newRev)
                    {
                        recordLog(_logPath, "Revison Number is corresponding : " + newRev);
                        return UpdateResult.SuccessNoUpdate;
                    }

                    recordLog(_logPath, "Result:Success URL:<" + SUM_URL + "> Rev." + REV + " -> " + newRev);

                    //データURL
                    string DATA_URL = OperateXMLDoc.getValuefromXML(newXmlDocument, "DATA_URL", "");

                    try
                    {
                        //ZIP？文字列のファイルをテンポラリにダウンロードし、そのパスを返す
                        zipPath = DataDownload(DATA_URL);
                    }
                    catch (Exception e1)
                    {
                        //ダウンロード失敗
                        recordLog(_logPath, "Failed the ZIP downloading. (" + DATA_URL + ")");
                        // Rethrown after logging so the outer catch records it and returns Fail.
                        // An empty or malformed DATA_URL fails the same way, because new Uri
                        // throws before any download starts.
                        throw e1;
                    }

                    //データURLの署名ファイルURLから署名データを取得
                    string datSignUrl = OperateXMLDoc.getValuefromXML(newXmlDocument, "DATA_URL_SIGN", "");
                    // This signature URL comes from the downloaded summary, not the local one, and
                    // the ZIP is checked only when that URL is present.
                    if (!string.IsNullOrEmpty(datSignUrl))
                    {
                        //署名ファイルから署名データを取得
                        byte[] dataSignatureByte = getHashFromWebFile(datSignUrl);

                        // The file overload catches its own errors and returns false, so a bad or
                        // empty signature here takes the false branch. The finally block still
                        // deletes the temp ZIP.
                        bool verifyDatSign = checksignature(zipPath, dataSignatureByte);
                        if (!verifyDatSign)
                        {
                            recordLog(_logPath, "The sigunature is not corresponding: " + zipPath);
                            return UpdateResult.Fail;
                        }

                    }

                    long zipsize = 0;

                    if (zipPath != "")
                    {
                        try
                        {
                            FileInfo file = new FileInfo(zipPath);
                            // The size only feeds the log line. Failing to read it is logged and
                            // does not stop the update.
                            zipsize = file.Length;
                        }
                        catch (Exception e)
                        {
                            _garlaLin.WriteErrorLog("ZIP file size is NOT obtained", e);
                        }


                        // The revision names a folder under GarlaLin; one that leads out of it is refused
                        // before anything is created or deleted there.
                        string revFolder = Path.Combine(_userBoardDirectory, newRev);
                        // For example, with _userBoardDirectory C:\U\GarlaLin, the revision ..\x
                        // resolves to C:\U\x, and a rooted revision replaces the base entirely;
                        // both are refused. The exception reaches the outer catch while
                        // zipExctructPathOnTemp is still empty, so nothing is deleted.
                        if (!IsInsideDirectory(_userBoardDirectory, revFolder))
                        {
                            throw new Exception("Summary.xml has invalid revision (" + newRev + ")");
                        }
                        zipExctructPathOnTemp = revFolder;
                        // An existing folder for the same revision is reused, and extraction
                        // writes into it as it stands.
                        if (!Directory.Exists(zipExctructPathOnTemp))
                        {
                            Directory.CreateDirectory(zipExctructPathOnTemp);
                        }

                        try
                        {
                            // Extracts straight into the revision folder. On failure the outer
                            // catch deletes that whole folder, even if it existed before this
                            // pass.
                            ZIPBoardData.startUnZip(zipExctructPathOnTemp, zipPath);
                        }
                        catch (Exception e1)
                        {
                            //一時展開失敗
                            recordLog(_logPath, "Failed the ZIP Extracting. " + zipPath);
                            throw e1;
                        }

                        //更新後のsummary.xmlをUserフォルダに保存する
                        try
                        {
                            // Rewound because the first Load read the stream to its end. Reloading
                            // gives a separate document to save.
                            sumStream.Position = 0;
                            XmlDocument newXmlDocumentTmp = new XmlDocument();
                            newXmlDocumentTmp.Load(sumStream);
                            // Overwrites the user's Summary.xml, which GetSummaryXmlPath prefers
                            // from now on, so the next pass compares against newRev. Saving comes
                            // after extraction, so a failed extraction never advances the stored
                            // revision.
                            _currentSummaryPath = Path.Combine(_userBoardDirectory, "Summary.xml");
                            newSummaryXmlPath = _currentSummaryPath;
                            newXmlDocumentTmp.Save(_currentSummaryPath);
                        }
                        catch (Exception e1)
                        {
                            //更新されたsummary.xmlの作成失敗
                            recordLog(_logPath, "Failed the new summary.xml creating.");
                            throw e1;
                        }

                        recordLog(_logPath, "URL:<" + SUM_URL + ">" + "\n" +
                                            "Rev." + newRev + "\n" +
                                            "DataURL:<" + DATA_URL + ">" + "\n" +
                                            " Extruct to <" + zipExctructPathOnTemp + ">" + "\n" +
                                            "Zip_size:" + zipsize.ToString() + "Byte");

                        // BeginInvoke queues WebUpdated on the target's dispatcher and returns at
                        // once, so this background thread does not wait for the board to reload.
                        _garlaLin.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(_garlaLin.WebUpdated));
                    }
                }
            }
            catch (Exception e)
            {
                _garlaLin.WriteErrorLog("Web Update Error", e);

                // Removes the revision folder chosen in this pass. Errors raised before the
                // revision check leave the path empty, and nothing is removed.
                if (!string.IsNullOrEmpty(zipExctructPathOnTemp) && Directory.Exists(zipExctructPathOnTemp))
                {
                    Directory.Delete(zipExctructPathOnTemp, true);
                }

                return UpdateResult.Fail;
            }
            finally
            {
                // Runs on every exit after the download, including the early Fail returns, so the
                // fixed temp file board.zip does not linger.
                if (!string.IsNullOrEmpty(zipPath) && File.Exists(zipPath))
                {
                    //裏に残っていたらダメなので消す。すでに展開して使っているのでそのことに対する影響は無い。
                    File.Delete(zipPath);
                }

            }
            return UpdateResult.SuccessUpdated;
        }
        // pathがbaseDirの配下にあるかを判定
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // The trailing separator stops a sibling such as GarlaLinOld from matching GarlaLin.
            // It also makes the base folder itself count as outside.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // Case is ignored because Windows paths are case-insensitive.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// get summary file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static byte[] downloadSummary(string filePath)
        {
            // Stays null on any error, including an invalid URL, because the catch discards the
            // exception.
            byte[] fileByte = null;

            try
            {
                WebClient wc = new WebClient();
                fileByte = wc.DownloadData(filePath);
            }
            catch (Exception)
            {
            }

            return fileByte;
        }        
        /// <summary>
        /// get ZIP from the specified URL
        /// </summary>
        /// <param name="filePath">path of the ZIP file</param>
        /// <returns></returns>
        internal string DataDownload(string filePath)
        {
            //Tempフォルダパスに「BOARDDATA_ZIP」の名前をつけて、入手元URLの指すZIPをダウンロード
            string zipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), BOARDDATA_ZIP);
            // Every call writes the same temp file name, so each pass overwrites the previous ZIP.
            // new Uri sits outside the try, so a malformed URL throws before any file exists.
            Uri zipuri = new Uri(filePath);
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadFile(zipuri, zipPath);
                return zipPath;
            }
            catch (Exception ex)
            {
                // Removes a partly written file before rethrowing. File.Delete does nothing if the
                // file was never created.
                File.Delete(zipPath);
                throw ex;
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// Web上のハッシュファイルからハッシュデータを取得する
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static byte[] getHashFromWebFile(string filePath)
        {
            byte[] hash = null;
            WebClient wc = new WebClient();
            // The signature file is read as text and must hold Base64. Any other content makes
            // FromBase64String throw.
            string sign= wc.DownloadString(filePath);
            if (sign != "")//ハッシュファイルが空の場合は何もせず
            {
                hash = System.Convert.FromBase64String(sign);
            }
            return hash;
        }

        /// <summary>
        /// ハッシュ化対象の内容を比較する
        /// </summary>
        /// <param name="summaryFile"></param>
        /// <param name="signhash"></param>
        /// <returns></returns>
        private static bool checksignature(byte[] summaryFile, byte[] signhash)
        {
            bool isUpdatable = false;

            //MD5ハッシュを生成
            MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Hashes the whole downloaded summary in memory. verifySignature checks this digest,
            // not the raw data.
            byte[] hash = md5.ComputeHash(summaryFile);

            //公開鍵（XMLString）を使って署名を検証する
            isUpdatable = verifySignature(hash, signhash);

            return isUpdatable;
        }

        /// <summary>
        /// ハッシュ化対象の内容を比較する
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        private static bool checksignature(string filePath, byte[] signature)
        {
            // Unlike the byte-array overload, any error here returns false instead of propagating,
            // such as an unreadable file or a null signature.
            bool isUpdatable = false;

            try
            {
                byte[] hash;

                //MD5ハッシュを生成（ファイルストリームからMD5ハッシュを算出）
                //ファイルを開く
                using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Hashes the file by streaming it, so the ZIP is never loaded into memory at
                    // once.
                    MD5 md5 = new MD5CryptoServiceProvider();
                    //ハッシュを計算する
                    hash = md5.ComputeHash(fs);
                }

                //公開鍵（XMLString）を使って署名を検証する
                isUpdatable = verifySignature(hash, signature);
            }
            catch { return false; }



            return isUpdatable;
        }




        /// <summary>
        /// 署名を検証する
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        private static bool verifySignature(byte[] hash, byte[] signature)
        {
            bool isUpdatable = false;
            //RSACryptoServiceProviderオブジェクトを作成
            RSACryptoServiceProvider rsa2 =
                new RSACryptoServiceProvider();

            //公開鍵を設定する
            rsa2.FromXmlString("<RSAKeyValue><Modulus>6+Y3AsKvHhMW8zWilsA5E9jQ311qDIxQaLDK9iwdaxpWzzhVe5kKY3ii6z9Z7JIIQdjZ5tL/3l42rTPxhi0uIR+kiUQl8oZZme1zc4JdTWd9hHlafuLoQ+vfH94uEJYeYDz9HGvfCuYFah53GKXzmD03loxngP2wTg7z65wlZCk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

            //署名の検証オブジェクトの作成
            RSAPKCS1SignatureDeformatter def = new RSAPKCS1SignatureDeformatter(rsa2);
            // Must match how the hash was made, because PKCS#1 verification compares the digest
            // together with its algorithm identifier.
            def.SetHashAlgorithm("MD5");

            // True only when the signature, opened with the embedded public key, carries exactly
            // this digest.
            isUpdatable = def.VerifySignature(hash, signature);
            return isUpdatable;
        }

        #endregion

        #region log
        /// <summary>
        /// LogFile出力
        /// </summary>
        /// <param name="logFilePath"></param>
        /// <param name="Record"></param>
        internal static void recordLog(string logFilePath, string Record)
        {
            string dirName = Path.GetDirectoryName(logFilePath);
            // Creates the log folder if needed, so logging works before anything else has written
            // to the user path.
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            // Opened in append mode as UTF-8. Write errors inside are swallowed, but a failure to
            // open the file reaches the caller.
            using (var sr = new StreamWriter(logFilePath, true, Encoding.UTF8))
            {
                try
                {
                    if (!string.IsNullOrEmpty(Record))
                    {
                        sr.WriteLine("---");
                        // No line break follows the timestamp, so the first line of the record
                        // continues on the same line.
                        sr.Write(DateTime.Now.ToString() + " : ");
                        // Splits on \n so each part gets its own line. For example, "a\n\nb"
                        // writes "time : a", an empty line, then "b". A trailing \n adds no extra
                        // empty line because the loop stops at the end of the string.
                        int start = 0;
                        while (start < Record.Length)
                        {
                            int step = Record.IndexOf("\n", start);
                            if (step < 0)
                            {
                                //final line
                                sr.WriteLine(Record.Substring(start));
                                break;
                            }
                            else if (step == start)
                            {
                                //empty line
                                sr.WriteLine("");
                                start = step + 1;
                            }
                            else
                            {
                                sr.WriteLine(Record.Substring(start, step - start));
                                start = step + 1;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion


    }
}
