/*
 * Writes error reports to a log file in the user directory and shows them in the app's error
 * dialog. The static constructor resolves DataStore.GetUserDir, creates the directory if it is
 * missing and fixes the log path, so all later writes go there. The Show methods build user text
 * from resource strings plus an error code line, and build a separate diagnostic info string.
 * ShowAppErrorMessage then logs the full report through WriteErrorLog and hands it to the error
 * dialog on the UI thread. For a GadgetException, the Silent type is only debug-logged, while the
 * Fatal and SpecificMessage types supply their own text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    public static class ErrorMessage
    {
        private const string LOG_FILE_NAME = "BulletinBoardLog.txt";
        /// <summary>
        /// Both paths are set once by the static constructor and only read afterwards.
        /// </summary>
        private static string _logFilePath;
        private static string _logFileDir;
        // constructor
        static ErrorMessage()
        {
            // This runs once before the class is first used; if creating the directory throws, the
            // error surfaces as a TypeInitializationException at that first use.
            string dir = DataStore.GetUserDir();
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            _logFileDir = dir;
            _logFilePath = Path.Combine(dir, LOG_FILE_NAME);
        }

        // ログファイルに書き込む
        public static string WriteErrorLog(string text, string errorInfo = null, Exception ex = null)
        {
            // Builds one block: a header with the local time, the message, the info (a null info
            // adds an empty line), the optional exception, the current stack and a closing "---"
            // line. The same text is returned so callers can show it.
            DateTime dt = DateTime.Now;
            string log = "---Error: " + dt.ToString() + "\r\n";
            log += "---Message:\r\n";
            log += text + "\r\n";
            log += "---Info:\r\n";
            log += errorInfo + "\r\n";
            if (ex != null)
            {
                log += "Exception:" + ex.ToString() + "\r\n" + ex.StackTrace.ToString();
            }
            // Passing true asks for file and line details in each frame when symbol data is
            // available.
            System.Diagnostics.StackTrace _st = new System.Diagnostics.StackTrace(true);
            log += "---Stack: " + _st.ToString();
            log += "\r\n---\r\n";

            WriteLog(log);
            return log;
        }

        /// <summary>
        /// FileMode.Append creates the log file if it is absent and writes at its end. Any failure
        /// is only written to debug output, so logging never throws to the caller.
        /// </summary>
        public static void WriteLog(string text)
        {
            try
            {
                using (FileStream fs = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write))
                {
                    // GetBytes returns only the encoded text; the BOM flag affects GetPreamble, so
                    // each appended block carries no BOM.
                    byte[] bytesToWrite = new UTF8Encoding(true).GetBytes(text);
                    fs.Write(bytesToWrite, 0, bytesToWrite.Length);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Works like WriteLog, but the caller's fileName is combined with the log directory as
        /// given.
        /// </summary>
        public static void WriteLogFile(string fileName, string text)
        {
            try
            {
                string file = Path.Combine(_logFileDir, fileName);
                using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write))
                {
                    byte[] bytesToWrite = new UTF8Encoding(true).GetBytes(text);
                    fs.Write(bytesToWrite, 0, bytesToWrite.Length);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// The log is written first, so the dialog receives the exact block that went to the file
        /// as its detail text.
        /// </summary>
        public static void ShowAppErrorMessage(string text, string errorInfo, Exception ex)
        {
            string output = WriteErrorLog(text, errorInfo, ex);
            App.InvokeUiThread(delegate()
            {
                BulletinBoardChildWindow.ShowErrorMessageBox(text, null, output);
            });
        }

        /// <summary>
        /// Builds a message for a file-related error. Example: errorCode 12 with hidden info "x"
        /// gives "ErrorCode: [name] x" followed by ERROR_CODE_FORMAT applied to 12, and the user
        /// text gets ARCHIVE_ERROR_FILE formatted with the file name.
        /// </summary>
        public static void ShowErrorMessageFile(string textResourceId, string file, ErrorCode errorCode, Exception ex, string hiddenErrorInfo = null)
        {
            // エラー情報
            string errorInfo = "ErrorCode: [" + errorCode.ToString() + "]";
            if (hiddenErrorInfo != null)
            {
                errorInfo += " " + hiddenErrorInfo;
            }
            // エラーコードのテキスト
            string errorCodeText = App.GetResourceString("ERROR_CODE_FORMAT");
            // The format's placeholder receives the numeric enum value, not its name.
            errorCodeText = String.Format(errorCodeText, (int)errorCode);
            errorInfo += " " + errorCodeText;

            // 最終メッセージ
            string text = "";
            string ered = "";
            // If a lookup or Format throws, text and ered keep what they held, possibly empty, and
            // the dialog is still shown.
            try
            {
                // A null resource id falls back to the generic FATAL_ERROR text.
                if (textResourceId == null)
                {
                    textResourceId = "FATAL_ERROR";
                }
                text = App.GetResourceString(textResourceId);
                string filedFormat = App.GetResourceString("ARCHIVE_ERROR_FILE");
                ered = String.Format(filedFormat, file);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(ex);
            }
            ShowAppErrorMessage(text + "\r\n" + ered, errorInfo, ex);
        }


        // テキストに該当のエラーコードを追加して、アプリのメッセージボックスで表示
        public static void ShowFatalErrorMessage(ErrorCode errorCode, Exception ex, string hiddenErrorInfo = null)
        {
            ShowErrorMessage("FATAL_ERROR", errorCode, ex, hiddenErrorInfo);
        }

        /// <summary>
        /// This is the main entry for error codes; ShowFatalErrorMessage calls it with FATAL_ERROR.
        /// </summary>
        public static void ShowErrorMessage(string textResourceId, ErrorCode errorCode, Exception ex = null, string hiddenErrorInfo = null)
        {
            // エラー情報
            string errorInfo = "ErrorCode: [" + errorCode.ToString() + "]";
            if (hiddenErrorInfo != null)
            {
                errorInfo += " " + hiddenErrorInfo;
            }

            if (ex != null && ex is GadgetException)
            {
                GadgetException ge = ex as GadgetException;
                // Every branch returns, so a gadget exception never reaches the generic text
                // below; an unlisted type shows nothing and logs nothing.
                switch (ge.Type)
                {
                    case GadgetExceptionType.Silent:
                        {
                            MyDebug.WriteLine("GadgetException:Silent: {0}", ex);
                            return;
                        }
                    case GadgetExceptionType.Fatal:
                        {
                            string text0 = App.GetResourceString("ERROR_OCCURED_FORMAT");
                            string text1 = String.Format(text0, ge.GadgetName);

                            string errorCodeFormat = App.GetResourceString("ERROR_CODE_FORMAT");
                            // The Fatal branch shows the gadget's own ErrorCode; the errorCode
                            // argument appears only in errorInfo.
                            string errorCodeText = String.Format(errorCodeFormat, ge.ErrorCode);

                            ShowAppErrorMessage(text1 + "\r\n" + errorCodeText, errorInfo, ex);
                            return;
                        }
                    case GadgetExceptionType.SpecificMessage:
                        {
                            // The gadget supplies the whole user text here.
                            ShowAppErrorMessage(ge.SpecificMessage, errorInfo, ex);
                            return;
                        }
                    default:
                        return;
                }
            }

            // エラーコードのテキスト
            string text = "";
            string errorCodeText2 = "";
            try
            {
                if (textResourceId == null)
                {
                    textResourceId = "FATAL_ERROR";
                }
                text = App.GetResourceString(textResourceId);

                string errorCodeFormat = App.GetResourceString("ERROR_CODE_FORMAT");
                errorCodeText2 = String.Format(errorCodeFormat, (int)errorCode);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(ex);
            }

            // Blank lines are appended only after non-empty parts, so missing parts leave no
            // leading gaps. Example: text "A" with no exception text gives "A\r\n\r\n" followed by
            // the code text.
            if (!String.IsNullOrEmpty(text))
            {
                text += "\r\n\r\n";
            }
            // Only IO and web exceptions add their Message to the user text.
            string exText = GetExceptionDisplayText(ex);
            if (!String.IsNullOrEmpty(exText))
            {
                exText += "\r\n\r\n";
            }

            ShowAppErrorMessage(text + exText + errorCodeText2, errorInfo, ex);
        }


        // テキストに該当のエラーコードを追加して、アプリのメッセージボックスで表示
        public static void ShowErrorMessageText(string text, ErrorCode errorCode, Exception ex, string hiddenErrorInfo)
        {
            // エラー情報
            string errorInfo = "ErrorCode: [" + errorCode.ToString() + "]";
            if (hiddenErrorInfo != null)
            {
                errorInfo += " " + hiddenErrorInfo;
            }

            if (ex != null && ex is GadgetException)
            {
                GadgetException ge = ex as GadgetException;
                switch (ge.Type)
                {
                    case GadgetExceptionType.Silent:
                        {
                            MyDebug.WriteLine("GadgetException:Silent: {0}", ex);
                            return;
                        }
                    case GadgetExceptionType.Fatal:
                        {
                            string text0 = App.GetResourceString("ERROR_OCCURED_FORMAT");
                            string text1 = String.Format(text0, ge.GadgetName);

                            string errorCodeFormat = App.GetResourceString("ERROR_CODE_FORMAT");
                            string errorCodeText = String.Format(errorCodeFormat, ge.ErrorCode);

                            ShowAppErrorMessage(text1 + "\r\n" + errorCodeText, errorInfo, ex);
                            return;
                        }
                    case GadgetExceptionType.SpecificMessage:
                        {
                            ShowAppErrorMessage(ge.SpecificMessage, errorInfo, ex);
                            return;
                        }
                    default:
                        return;
                }
            }

            // エラーコードのテキスト
            string errorCodeText2 = "";
            // From here the flow matches ShowErrorMessage, except that the text comes from the
            // caller, so there is no FATAL_ERROR fallback and a null text adds nothing.
            try
            {
                string errorCodeFormat = App.GetResourceString("ERROR_CODE_FORMAT");
                errorCodeText2 = String.Format(errorCodeFormat, (int)errorCode);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(ex);
            }

            if (!String.IsNullOrEmpty(text))
            {
                text += "\r\n\r\n";
            }
            string exText = GetExceptionDisplayText(ex);
            if (!String.IsNullOrEmpty(exText))
            {
                exText += "\r\n\r\n";
            }

            ShowAppErrorMessage(text + exText + errorCodeText2, errorInfo, ex);
        }

        // 例外について表示するメッセージを取得
        private static string GetExceptionDisplayText(Exception ex)
        {
            // Because the test uses is, subclasses such as FileNotFoundException also match; a
            // null ex matches neither test and yields "".
            if (ex is System.IO.IOException)
            {
                return ex.Message;
            }
            if (ex is System.Net.WebException)
            {
                return ex.Message;
            }
            return "";
        }

        // ウインドウ
        public static string GetCaptionString()
        {
            // The window caption comes from the APP_NAME resource.
            return App.GetResourceString("APP_NAME");
        }
    }
}
