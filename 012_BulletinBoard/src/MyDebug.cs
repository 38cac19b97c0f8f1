using System;
using System.Diagnostics;

internal class MyDebug
{
    public static bool IsDebug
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

    static public Action<Exception> ExceptionLogger;
    static public bool LogException = false;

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

    public static void WriteLine(object o)
    {
    }

    public static void WriteLine(string format, params object[] args)
    {
    }

    public static void WriteLineStackSkip(int stackSkipFrames, string format, params object[] args)
    {
    }

    public static void WriteLineStackSkip(int stackSkipFrames, string format)
    {
    }

    public static void Assert(bool condition)
    {
    }

    public static string GetFileLine(int stackSkipFrames)
    {
        try
        {
            StackFrame stackFrame = new StackFrame(stackSkipFrames, true);
            String fileShort = stackFrame.GetFileName();
            if (fileShort == null)
            {
                return "";
            }
            int line = stackFrame.GetFileLineNumber();
            int lastSpan = fileShort.LastIndexOf('\\');
            if (0 <= lastSpan)
            {
                fileShort = fileShort.Substring(lastSpan + 1);
            }
            String fileLine = "";
            fileLine += fileShort;
            fileLine += "(";
            fileLine += line.ToString();
            fileLine += "):";
            return fileLine;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public static string Dump(byte[] bytes)
    {
        string output = "";

        for (int i = 0; i < bytes.Length; i++)
        {
            output += bytes[i].ToString("X2");
            if (i % 8 == 7)
            {
                output += "\r\n";
            }
            else
            {
                output += " ";
            }
        }

        return output;
    }
}
