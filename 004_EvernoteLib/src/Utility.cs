/*
 * Static helpers shared across the program: file and directory paths (executable location, free
 * file and folder names, recursive copy), a low-nibble-first hex encoding of byte arrays, time
 * formatting, string-to-stream conversion, and small comparison, list and string extensions. The
 * members are independent of each other. The notable links are that CreateUniqueFilePath shortens
 * the prefix and then asks CreateUniqueFileName for a free name, and that DecodeBinary reverses
 * EncodeBinary because DecodeByte accepts exactly the digits in ENCODE_TABLE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

public static class Utility {
    #region Files

    /// <summary>
    /// Includes the dot, as Path.GetExtension returns it, so it can be passed straight to
    /// IsExtentionEqual.
    /// </summary>
    public const string EXE_EXT = ".exe";

    #endregion // Files

    #region ===========================================Comparison

    /// <summary>
    /// True only when the difference is strictly below threshold: IsEqual(1.0, 1.05, 0.1) is true,
    /// a difference exactly equal to threshold gives false, and a NaN operand always gives false.
    /// </summary>
    public static bool IsEqual(double x1, double x2, double threshold) {
        return System.Math.Abs(x1 - x2) < threshold;
    }

    #endregion Comparison

    #region File & Directory handling

    /// <summary>
    /// Directory of the assembly that contains this class, taken from its Location; this need not
    /// be the directory of the process's startup executable.
    /// </summary>
    public static string GetExecutableDirectory() {
        var asm = Assembly.GetExecutingAssembly();
        var exePath = asm.Location;
        var dirPath = System.IO.Path.GetDirectoryName(exePath);
        return dirPath;
    }

    /// <summary>
    /// Joins that directory with fileName; no check is made that the file exists.
    /// </summary>
    public static string GetExecutableDirectoryPath(string fileName) {
        var dirName = GetExecutableDirectory();
        var filePath = Path.Combine(dirName, fileName);
        return filePath;
    }

    public static string CreateUniqueDirectoryPath(string parentDir, string prefix) {
        return System.IO.Path.Combine(parentDir, CreateUniqueDirectoryName(parentDir, prefix));
    }

    /// <summary>
    /// Probes prefix0, prefix1, ... and returns the first name with no existing directory, so with
    /// "tmp0" taken the result is "tmp1". Only a name is returned; nothing is created.
    /// </summary>
    public static string CreateUniqueDirectoryName(string parentDir, string prefix) {
        for (int i = 0; i < Int32.MaxValue; i++) {
            var dir = prefix + i.ToString();
            var path = System.IO.Path.Combine(parentDir, dir);
            if (!System.IO.Directory.Exists(path))
                return dir;
        }
        return null;
    }

    /// <summary>
    /// Unlike the directory version, this first tries prefix + extension with no number, and only
    /// then prefix0, prefix1, ...; for "log" and ".txt" with log.txt present the result is
    /// "log0.txt". It returns just the file name and creates nothing.
    /// </summary>
    static string CreateUniqueFileName(string dir, string prefix, string extension) {
        var fileName = prefix + extension;
        var path = System.IO.Path.Combine(dir, fileName);

        if (!System.IO.File.Exists(path)) {
            return fileName;
        }

        for (int i = 0; i < Int32.MaxValue; i++) {
            fileName = prefix + i.ToString() + extension;
            path = System.IO.Path.Combine(dir, fileName);
            if (!System.IO.File.Exists(path))
                return fileName;
        }

        return null;
    }

    /// <summary>
    /// Limits the prefix to 255 minus the directory and extension lengths minus 10, the 10 leaving
    /// room for the counter CreateUniqueFileName may append (counter values below Int32.MaxValue
    /// have at most ten digits). Example: a 100-character dir and ".txt" allow 141 characters, so a
    /// 200-character prefix is cut to its first 141.
    /// </summary>
    public static string CreateUniqueFilePath(string dir, string prefix, string extension) {
        int dirLen = dir.Length;
        int extLen = extension.Length;
        var carryingLen = 255 - dirLen - extLen - 10;

        if (carryingLen < prefix.Length) {
            var idealLength = carryingLen;
            // The cut never goes below three characters, even when the directory alone uses up the
            // budget.
            idealLength = Math.Max(idealLength, 3);
            prefix = prefix.Substring(0, idealLength);
            MyDebug.WriteLine("short prefix [{0}]", prefix);
        }

        return System.IO.Path.Combine(dir, CreateUniqueFileName(dir, prefix, extension));
    }

    /// <summary>
    /// Splits fileName into name and extension, "report.pdf" into "report" and ".pdf", so any
    /// counter lands before the extension, as in "report0.pdf".
    /// </summary>
    public static string CreateUniqueFilePath(string dir, string fileName) {
        var prefix = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        return CreateUniqueFilePath(dir, prefix, extension);
    }

    public static bool IsExecutable(string path) {
        return IsExtentionEqual(path, EXE_EXT);
    }

    /// <summary>
    /// Case-insensitive comparison of the path's extension, dot included, with ext: "A.EXE" matches
    /// ".exe" but not "exe". A path without an extension yields an empty string and matches only an
    /// empty ext.
    /// </summary>
    public static bool IsExtentionEqual(string path, string ext) {
        var e = Path.GetExtension(path);
        if (0 == String.Compare(e, ext, /*ignoreCase*/true)) {
            return true;
        } else {
            return false;
        }
    }

    #endregion File & Directory handling

    #region Computer Cryptography

    /// <summary>
    /// Writes each byte as two hex digits, low nibble first: 0x3C becomes "C3", and {0x01, 0xAB}
    /// becomes "10BA". The output is twice the input length and uses upper-case digits only.
    /// </summary>
    public static string EncodeBinary(byte[] data) {
        var chars = new char[data.Length * 2];
        for (int i = 0; i < data.Length; i++) {
            chars[i * 2] = ENCODE_TABLE[(data[i]) & 0x0F];
            chars[i * 2 + 1] = ENCODE_TABLE[(data[i] >> 4) & 0x0F];
        }

        return new string(chars);
    }

    /// <summary>
    /// Maps '0'-'9' to 0-9 and 'A'-'F' to 10-15; any other character, lower-case 'a'-'f' included,
    /// yields 0 without an error.
    /// </summary>
    static byte DecodeByte(char c) {
        byte b = 0;

        if ('0' <= c && c <= '9') {
            b = (byte)((byte)c - (byte)('0'));
        } else if ('A' <= c && c <= 'F') {
            b = (byte)((byte)c - (byte)('A') + (byte)10);
        }

        return b;
    }

    /// <summary>
    /// The first character of each pair is the low nibble and the second the high, so "C3" gives 12
    /// + (3 &lt;&lt; 4) = 60 = 0x3C. An odd final character is ignored, since the length is halved
    /// with integer division.
    /// </summary>
    public static byte[] DecodeBinary(string data) {
        var len = data.Length / 2;
        var bytes = new byte[len];
        for (int i = 0; i < len; i++) {
            char c0 = data[i * 2];
            byte b0 = DecodeByte(c0);

            char c1 = data[i * 2 + 1];
            byte b1 = DecodeByte(c1);

            bytes[i] = (byte)(b0 + (b1 << 4));
        }

        return bytes;
    }

    #endregion Computer Cryptography

    #region Directorty Copy

    /// <summary>
    /// Copies every file from sourceDirName into destDirName, overwriting files of the same name,
    /// and when copySubDirs is true recurses into each subfolder with the same flag, so the whole
    /// tree is copied. Files already in the destination that are absent from the source stay in
    /// place.
    /// </summary>
    public static void DirectoryCopy(
    string sourceDirName, string destDirName, bool copySubDirs) {
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);
        DirectoryInfo[] dirs = dir.GetDirectories();

        // If the source directory does not exist, throw an exception.
        if (!dir.Exists) {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // If the destination directory does not exist, create it.
        if (!Directory.Exists(destDirName)) {
            Directory.CreateDirectory(destDirName);
        }


        // Get the file contents of the directory to copy.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files) {
            // Create the path to the new copy of the file.
            string temppath = Path.Combine(destDirName, file.Name);

            // Copy the file.
            file.CopyTo(temppath, true);
        }

        // If copySubDirs is true, copy the subdirectories.
        if (copySubDirs) {

            foreach (DirectoryInfo subdir in dirs) {
                // Create the subdirectory.
                string temppath = Path.Combine(destDirName, subdir.Name);

                // Copy the subdirectories.
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }
    #endregion // Directory

    #region date&time

    /// <summary>
    /// Converts a UTC FILETIME value to local time and formats it as year/month/day
    /// hour:minute:second.milliseconds. Only the milliseconds are zero-padded, so month 3, minute 7
    /// and 45 ms appear as "3", "7" and "045".
    /// </summary>
    public static string FileTimeToString(long fileTimeUtc) {
        var dt1 = DateTime.FromFileTimeUtc(fileTimeUtc);

        var dt = dt1.ToLocalTime();
        string s = string.Format("{0}/{1}/{2} {3}:{4}:{5}.{6}",
            dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond.ToString("000")
        );

        return s;
    }

    /// <summary>
    /// Returns the last write time as a UTC FILETIME, the form FileTimeToString accepts; for a
    /// missing file FileInfo reports a fixed placeholder time instead of throwing.
    /// </summary>
    public static long GetLastWriteTime(string path) {
        var fi = new FileInfo(path);
        return fi.LastWriteTimeUtc.ToFileTimeUtc();
    }

    #endregion // date&time

    #region Stream

    /// <summary>
    /// Writes str into a new MemoryStream with StreamWriter's default UTF-8 encoding and rewinds it
    /// so a reader starts at the first byte. The writer is flushed but not disposed, because
    /// disposing it would also close the returned stream; the caller owns the stream.
    /// </summary>
    public static Stream StringToStream(this string str) {
        var stream = new System.IO.MemoryStream();
        var writer = new System.IO.StreamWriter(stream);
        writer.Write(str);
        writer.Flush();
        stream.Seek(0, System.IO.SeekOrigin.Begin);
        return stream;
    }

    #endregion // Stream

    #region Miscs

    /// <summary>
    /// Index of the first element equal to the minimum, so {3, 1, 1} gives 1. An empty array makes
    /// Min throw InvalidOperationException before the loop runs.
    /// </summary>
    public static int GetMinIndex(double[] list) {
        var minimum = list.Min();

        for (int i = 0; i < list.Length; i++) {
            if (list[i] == minimum) {
                return i;
            }
        }
        throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Looks for the relative path under %ProgramFiles% and then under %ProgramFiles(x86)%,
    /// returning the first full path where a file exists, or null. An undefined variable is left
    /// unexpanded by ExpandEnvironmentVariables, and File.Exists then returns false.
    /// </summary>
    public static string GetProgramFilesPath(string pathUnderProgramFiles) {
        // check in %ProgramFiles%

        var path = Environment.ExpandEnvironmentVariables(Path.Combine("%ProgramFiles%", pathUnderProgramFiles));
        if (File.Exists(path)) {
            return path;
        }

        // check in %ProgramFiles(x86)%

        path = Environment.ExpandEnvironmentVariables(Path.Combine("%ProgramFiles(x86)%", pathUnderProgramFiles));
        if (File.Exists(path)) {
            return path;
        }

        return null;
    }

    /// <summary>
    /// True only for an absolute path to an existing file; a relative path is rejected even if it
    /// exists, and File.Exists rejects a directory.
    /// </summary>
    public static bool IsFile(string arg) {
        if (Path.IsPathRooted(arg) && File.Exists(arg)) {
            return true;
        }

        return false;
    }

    public static bool IsUrl(string arg) {
        if (0 == String.Compare(arg, 0, "http://", 0, "http://".Length, /*ignoreCase*/true)) {
            return true;
        }

        if (0 == String.Compare(arg, 0, "https://", 0, "https://".Length, /*ignoreCase*/true)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Renders each item in brackets: {1, 2} gives "( [1] [2] )", an empty list gives "( )" and
    /// null gives "( null)". A null item makes ToString throw.
    /// </summary>
    public static string ListToString<T>(IEnumerable<T> list) {
        var s = "( ";
        if (list != null) {
            foreach (var i in list) {
                s += "[";
                s += i.ToString();
                s += "] ";
            }
        } else {
            s += "null";
        }

        s += ")";

        return s;
    }

    /// <summary>
    /// Same layout, with each item's text produced by the toString delegate instead of ToString, so
    /// the delegate decides how null items appear.
    /// </summary>
    public static string ListToString<T>(IEnumerable<T> list, Func<T, string> toString) {
        var s = "( ";
        if (list != null) {
            foreach (var i in list) {
                s += "[";
                s += toString(i);
                s += "] ";
            }
        } else {
            s += "null";
        }

        s += ")";

        return s;
    }

    #endregion // Miscs

    #region Extension Methods

    /// <summary>
    /// Null counts as empty. Count() may enumerate the whole sequence, so a lazy or one-shot
    /// sequence is walked to get the answer.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> e) {
        return e == null || 0 == e.Count();
    }

    /// <summary>
    /// A count that treats null as zero instead of throwing.
    /// </summary>
    public static int SafeCount<T>(this IEnumerable<T> e) {
        if (e == null)
            return 0;
        return e.Count();
    }

    public static bool IsNullOrEmpty(this string str) {
        return String.IsNullOrEmpty(str);
    }

    /// <summary>
    /// Two nulls are equal and a single null is unequal; otherwise String.Compare with ignoreCase
    /// applies the current culture's rules, not an ordinal comparison.
    /// </summary>
    public static bool IsEqualIgnoreCase(this string strA, string strB) {
        if (strA == null && strB == null)
            return true;

        if (strA == null && strB != null)
            return false;

        if (strA != null && strB == null)
            return false;

        return 0 == String.Compare(strA, strB, /*ignoreCase*/true);
    }


    /// <summary>
    /// Case-sensitive counterpart of IsEqualIgnoreCase; String.Compare is again culture-sensitive,
    /// so the result can differ from == for canonically equivalent strings.
    /// </summary>
    public static bool IsEqual(this string strA, string strB) {
        if (strA == null && strB == null)
            return true;

        if (strA == null && strB != null)
            return false;

        if (strA != null && strB == null)
            return false;

        return 0 == String.Compare(strA, strB, /*ignoreCase*/false);
    }

    /// <summary>
    /// True when s starts with text, found with IndexOf, which is culture-sensitive and scans the
    /// whole string when text does not occur. An empty text gives index 0 and so true; a null s
    /// gives false.
    /// </summary>
    public static bool BeginsWith(this String s, String text) {
        return (s != null && 0 == s.IndexOf(text));
    }


    /// <summary>
    /// Splits on token and drops empty pieces: "a,,b," with ',' gives ["a", "b"], and ",a" gives
    /// ["a"]. Each pass takes the text before the next token, skips a token at the front, or takes
    /// the rest when no token remains. An empty input gives an empty list.
    /// </summary>
    public static List<string> Tokenize(this string str, char token) {
        var list = new List<string>();

        string substr = str;
        while (0 < substr.Length) {
            int idx = substr.IndexOf(token);
            if (0 < idx) {
                var s = substr.Substring(0, idx);
                list.Add(s);
                substr = substr.Substring(idx + 1);
            } else if (idx == 0) {
                substr = substr.Substring(1);
            } else {
                list.Add(substr);
                break;
            }
        }
        return list;
    }

    /// <summary>
    /// Creates the caller's list when it is null, which is why list is passed by ref, and then
    /// appends t.
    /// </summary>
    public static void SafeAddList<T>(ref List<T> list, T t) {
        if (list == null) {
            list = new List<T>();
        }

        list.Add(t);
    }

    /// <summary>
    /// True only for finite values above zero; NaN, both infinities, zero and negative values give
    /// false.
    /// </summary>
    public static bool IsPositive(double d) {
        if (double.IsNaN(d))
            return false;

        if (double.IsNegativeInfinity(d))
            return false;

        if (double.IsPositiveInfinity(d))
            return false;

        if (0.0 < d)
            return true;

        return false;
    }

    #endregion // Extension Methods

    #region Files

    /// <summary>
    /// Case-insensitive check for the ".url" extension, done through IsExtentionEqual.
    /// </summary>
    public static bool IsUrlFile(string path){
        return IsExtentionEqual(path, ".url");
    }
    #endregion // Files
    #region Privates

    /// <summary>
    /// Upper-case hex digits indexed by nibble value; DecodeByte accepts exactly these sixteen
    /// characters.
    /// </summary>
    static readonly char[] ENCODE_TABLE = new char[] { 
        '0', '1', '2','3', '4','5', '6', '7', '8', '9', 
        'A', 'B', 'C','D', 'E','F'
    };

    #endregion // Privates
}
