/*
 * Debug helpers. Every writing method and Enter has an empty body, so calls to them do nothing.
 * GetFileLine and GetFunction describe a frame on the call stack, and Dump formats bytes as hex.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Principal;

public class MyDebug {

	public static void WriteLine(object o)
	{
	}
	public static void WriteValue(string str, object o)
	{
	}
	public static void WriteLine(string str)
	{
	}
	public static void WriteLine(string format, params object[] args)
	{
	}
	public static void Enter()
	{
	}
	/// <summary>
	/// stackSkipFrames counts frames up from here. The result is the file name after the last
	/// backslash, as in "Foo.cs(42):", or "" when no file name is available or something throws.
	/// </summary>
	public static string GetFileLine(int stackSkipFrames)
	{
		try {
			StackFrame st = new StackFrame(stackSkipFrames,true);
			string filename = st.GetFileName();
			if (filename == null) return "";
			int lineNumber = st.GetFileLineNumber();

			int index = filename.LastIndexOf('\\');
			if(0 <= index) {
				filename = filename.Substring(index + 1);
			}

			string str = "";
			str += filename;
			str += "(";
			str += lineNumber.ToString();
			str += "):";
			return str;
		} catch (Exception ) {
			return "";
		}
	}
	public static string GetFunction(int stackSkipFrames)
	{
		try {
			StackFrame st = new StackFrame(stackSkipFrames,true);
			MethodBase mb = st.GetMethod();
			if (mb == null) return "";
			return mb.ReflectedType.FullName + ":" + mb.ToString();
		} catch (Exception ) {
			return "";
		}
	}
	/// <summary>
	/// Writes two hex digits per byte, separated by spaces, with a CRLF after every eighth byte; 8
	/// bytes give one line ending in CRLF.
	/// </summary>
	public static string Dump(Byte[] bytes)
	{
		string sum = "";
		for(int ii = 0 ; ii < bytes.Length ; ii++) {
			sum += bytes[ii].ToString("X2");
			if (ii % 8 == 7) {
				sum += "\r\n";
			} else {
				sum += " ";
			}
		}
		return sum;
	}
}
