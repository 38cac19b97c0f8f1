/*
 * Forwards exceptions to a static callback that callers may set, and formats a caller's file and
 * line or a byte array as text for diagnostics. WriteLine(Exception) forwards only when
 * LogException is also true, while ExceptionLog forwards whenever a callback is set.
 */
using System;
using System.Diagnostics;

class MyDebug {
    /// <summary>
    /// Shared by all callers; while it is null, exceptions passed to either forwarding method are
    /// dropped.
    /// </summary>
    public static Action<Exception> ExceptionLogger;
    public static bool LogException;
    
    public static bool IsDebug {
        get {
            return false;
        }
    }

    public static void WriteLine(Exception ex) {
        if (MyDebug.LogException && MyDebug.ExceptionLogger != null) {
            MyDebug.ExceptionLogger(ex);
        }
    }
    
    public static void ExceptionWrite(Exception ex) {
    }

    public static void ExceptionLog(Exception ex) {
        if (MyDebug.ExceptionLogger != null) {
            MyDebug.ExceptionLogger(ex);
        }
    }

    public static void WriteLine(object o) {
    }

    public static void WriteLine(string format, params object[] args) {
    }

    public static void WriteLineStackSkip(int stackSkipFrames, string format, params object[] args) {
    }

    public static void WriteLineStackSkip(int stackSkipFrames, string format) {
    }

    public static void Assert(bool condition) {
    }
    
    public static string GetFileLine(int stackSkipFrames) {
        try {
            // A stackSkipFrames of 0 is GetFileLine itself, so 1 is its caller; true asks for file
            // and line information.
            StackFrame st = new StackFrame(stackSkipFrames, true);
            string file = st.GetFileName();
            // Without debug symbols there is no file name, so an empty string is returned instead
            // of a bare "(0):".
            if (file == null) return "";
            int line = st.GetFileLineNumber();
            int k = file.LastIndexOf('\\');
            if (0 <= k) {
                file = file.Substring(k + 1);
            }
            string s = "";
            s += file;
            s += "(";
            s += line.ToString();
            s += "):";
            return s;
        }
        catch (Exception) {
            // Any failure while reading the frame yields an empty string, so this helper does not
            // throw.
            return "";
        }
    }
    
    /// <summary>
    /// Two uppercase hex digits per byte, eight per line; for example {0x0A, 0xFF} gives "0A FF ".
    /// A null array throws.
    /// </summary>
    public static string Dump(byte[] bytes) {
        string s = "";
        for (int i = 0; i < bytes.Length; ++i) {
            s += bytes[i].ToString("X2");
            if (i % 8 == 7) {
                s += "\r\n";
            }
            else {
                s += " ";
            }
        }
        return s;
    }
} // class MyDebug
