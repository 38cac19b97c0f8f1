using System;
using System.Runtime.Remoting.Messaging;
using System.Diagnostics;

class MyDebug
{
    static public Action<Exception> ExceptionLogger;

    static public bool IsDebug
    {
        get
        {
#if DEBUG
            return true;
#else
        return false;
#endif
        }
    }

    public static bool LogException = false;

    public static void WriteLine(Exception ex)
    {
        if (LogException && ExceptionLogger != null)
        {
            ExceptionLogger(ex);
        }
    }

    public static void ExceptionWrite(Exception ex)
    {
    }

    public static void ExceptionLog(Exception ex)
    {
        if (ExceptionLogger != null)
        {
            ExceptionLogger(ex);
        }
    }

    public static void WriteLine(Object o)
    {
    }

    public static void WriteLine(String format, params object[] args)
    {
    }
    public static void WriteLineStackSkip(int stackSkipFrames, String format, params object[] args)
    {
    }
    public static void WriteLineStackSkip(int stackSkipFrames, String format)
    {
    }

    public static void Assert(bool condition)
    {
    }

    public static String GetFileLine(int stackSkipFrames)
    {
        try
        {
            StackFrame frame = new StackFrame(stackSkipFrames, true);
            string file = frame.GetFileName();
            if (file == null) return "";
            int line = frame.GetFileLineNumber();
            int last = file.LastIndexOf('\\');
            if (0 <= last)
            {
                file = file.Substring(last + 1);
            }
            string s = "";
            s += file;
            s += "(";
            s += line;
            s += "):";
            return s;
        }
        catch (Exception)
        {
            return "";
        }
    }
    public static String Dump(Byte[] bytes)
    {
        String s = "";
        for (int i = 0; i < bytes.Length; i++)
        {
            s += bytes[i].ToString("X2");
            if ((i % 8) == 7)
            {
                s += "\r\n";
            }
            else
            {
                s += " ";
            }
        }
        return s;
    }
}
