/*
 * Starts UrlClipProc.exe from this assembly's folder with the URL as one quoted argument, then
 * waits for it.
 */
using System;
using System.IO;
using System.Reflection;

namespace UrlClip
{
    public class UrlClip
    {
        public void Start ( string url )
        {
            var ass = Assembly.GetExecutingAssembly().Location;
            ass = Path.GetDirectoryName ( ass );
            ass = Path.Combine ( ass, "UrlClipProc.exe" );
            // A null URL becomes "", and each quote becomes %22 so it cannot end the argument
            // early: a"b gives "a%22b".
            ass = ass + " \"" + ( url ?? "" ).Replace ( "\"", "%22" ) + "\"";

            var proc = Helper.RunProcess ( ass );
            // Waits at most 5000 ms for the started process to become idle.
            proc.WaitForInputIdle ( 5000 );
        }
    }
}
