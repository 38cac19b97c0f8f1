/*
 * Static helpers that describe a call site from the stack, either as a "file(line):" prefix or as
 * a type-and-method label, and that render byte arrays as hex text.
 */
using System;
using System.Diagnostics;

public class MyDebug {

	public static void WriteLine( object o ) {
	}

	public static void WriteValue( string str , object o ) {
	}

	public static void WriteLine( string str ) {
	}

	public static void WriteLine( string format , params object [] args ) {
	}

	public static void Enter() {
	}

	/// <summary>
	/// stackSkipFrames counts frames upward from here, so 0 is this method and 1 is its caller; a
	/// frame without file info, or any exception, yields "".
	/// </summary>
	public static string GetFileLine( int stackSkipFrames ) {
		try {
			StackFrame stackFrame = new StackFrame( stackSkipFrames , true );
			string path = stackFrame.GetFileName();
			if( path == null ) {
				return "";
			}
			int line = stackFrame.GetFileLineNumber();
			int pos = path.LastIndexOf('\\');
			if( 0 <= pos ) {
				path = path.Substring( pos + 1 );
			}
			string result = "";
			result += path;
			result += "(";
			result += line.ToString();
			result += "):";
			return result;
		}
		catch( Exception ) {
			return "";
		}
	}


	public static string GetFunction( int stackSkipFrames ) {
		try {
			StackFrame stackFrame = new StackFrame( stackSkipFrames , true );
			System.Reflection.MethodBase method = stackFrame.GetMethod();
			if( method == null ) {
				return "";
			}
			return method.ReflectedType.FullName + ":" + method.ToString();
		}
		catch( Exception ) {
			return "";
		}
	}

	/// <summary>
	/// Each byte becomes two uppercase hex digits; every eighth byte ends a CRLF line, and the
	/// others are followed by a space.
	/// </summary>
	public static string Dump( byte [] bytes ) {
		string result = "";
		for( int i = 0 ; i < bytes.Length ; i ++ ) {
			result += bytes [i].ToString("X2");
			if( i % 8 == 7 ) {
				result += "\r\n";
			}
			else {
				result += " ";
			}
		}
		return result;
	}
}
