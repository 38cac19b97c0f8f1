/*
 * Debug helpers. The WriteLine, WriteValue and Enter methods have empty bodies and do nothing,
 * while GetFileLine, GetFunction and Dump build strings from a stack frame or a byte array.
 */
using System;

//デバッグ処理用クラス
public class MyDebug
{
    public static void WriteLine(object o)
    {
    }
    public static void WriteValue(String str, object o)
    {
    }
    public static void WriteLine(String str)
    {
    }
    public static void WriteLine(String format, params object[] args)
    {
    }
    public static void Enter()
    {
    }

    public static String GetFileLine(int stackSkipFrames)
    {
        try
        {
            System.Diagnostics.StackFrame sf;
            // stackSkipFrames counts from this method, so a value of 1 names its caller; the file
            // name is null when no debug symbols are available.
            sf = new System.Diagnostics.StackFrame(stackSkipFrames, true);
            String result = sf.GetFileName();
            if (result == null)
            {
                return "";
            }
            int line = sf.GetFileLineNumber();
            int end = result.LastIndexOf('\\');
            if (0 <= end)
            {
                result = result.Substring(end + 1);
            }
            String all = "";
            all += result;
            all += "(";
            all += line.ToString();
            all += "):";
            return all;
            
        }
        catch(Exception )
        {
            return "";
        }
    }
    public static String GetFunction(int stackSkipFrames)
    {
        try
        {
            System.Diagnostics.StackFrame sf;
            sf = new System.Diagnostics.StackFrame(stackSkipFrames,true);
            System.Reflection.MethodBase mi = sf.GetMethod();
            if (mi == null)
            {
                return "";
            }
            // Returns the reflected type's full name, a colon and the method's signature text.
            return mi.ReflectedType.FullName + ":" + mi.ToString();
        }
        catch (Exception)
        {
            return "";
        }
    }

    public static String Dump(byte[] bytes)
    {
        String str = "";
        for (int i = 0; i < bytes.Length; i ++ )
        {
            str += bytes[i].ToString("X2");
            // Example: the bytes 0x01 and 0xAB give "01 AB "; after every eighth byte a CRLF takes
            // the place of the space.
            if ( (i % 8) == 7)
            {
                str += "\r\n";
            }else{
                str += " ";
            }
        }
        return str;
    }
}
