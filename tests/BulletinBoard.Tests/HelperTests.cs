/*
 * Checks that Helper.RunProcess finds a program whose path has spaces and is not quoted, and
 * passes the quoted argument through as one value.
 */
using System;
using System.IO;
using Xunit;

public class HelperTests
{
    [Fact]
    public void RunProcessFindsAnUnquotedProgramPathWithSpaces()
    {
        // The test runs only on Unix, where the shell script can run; elsewhere it returns at
        // once.
        if (Environment.OSVersion.Platform != PlatformID.Unix) return;
        string dir = Path.Combine(Path.GetTempPath(), "bb helper " + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string prog = Path.Combine(dir, "prog");
            string output = Path.Combine(dir, "out");
            File.WriteAllText(prog, "#!/bin/sh\necho \"$1\" > \"" + output + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + prog + "\"").WaitForExit();

            // The argument contains a space, so the script sees it whole only if the quoting
            // survives.
            using (var p = Helper.RunProcess(prog + " \"http://a/b c\""))
            {
                p.WaitForExit();
            }
            Assert.Equal("http://a/b c", File.ReadAllText(output).Trim());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
