/*
 * Checks how CmdLine.GetCommands turns an argument array into an ordered list of commands with
 * their values, and how GetEditLanguage picks the language after /edit. Switches that only shape
 * the start produce no command. Values taken by a switch are never read as commands of their own.
 */
using System.Linq;
using BulletinBoard;
using Xunit;

/// <summary>
/// Which command each switch of the command line leads to (CmdLine.GetCommands), for the
/// program's start and for a command line handed over by a second instance.
/// </summary>
public class CommandLineTests
{
    [Fact]
    public void EachSwitchLeadsToItsCommandAndTheStartUpSwitchesToNone()
    {
        // Everything before /SHOW (/edit with its language, /profile with its value,
        // /clearuserdata, /nolaunch, /home, /rect and /rect2 with their values) yields no command.
        // /SHOW shows that case is ignored, and the bare .TBS path at the end becomes
        // OpenShareFile.
        var args = new[] {
            "/edit", "ja-JP", "/profile", "work", "/clearuserdata", "/nolaunch", "/home", "/rect", "0,0,800,600", "/rect2", "0,600,800,1200",
            "/SHOW", "/hide", "/close", "/showanimation", "/hideanimation", "/kill", "/nextboard", "/prevboard", "/hwbutton", "/garlalin",
            "/add", @"C:\a.png", "/delete", @"C:\b.png", "/urldropfailed", "http://x/", "/navigate", "http://y/",
            "/webclip", @"C:\Temp\UrlClip\1\clip.html", "http://z/", @"C:\key.TBS" };
        var commands = CmdLine.GetCommands(args);

        Assert.Equal(new[] {
            CmdLineAction.Show, CmdLineAction.Hide, CmdLineAction.Close, CmdLineAction.ShowAnimation, CmdLineAction.HideAnimation,
            CmdLineAction.Kill, CmdLineAction.NextBoard, CmdLineAction.PrevBoard, CmdLineAction.HwButton, CmdLineAction.GarlaLin,
            CmdLineAction.AddFile, CmdLineAction.DeleteFile, CmdLineAction.UrlDropFailed, CmdLineAction.Navigate,
            CmdLineAction.WebClip, CmdLineAction.OpenShareFile }, commands.Select(c => c.Action).ToArray());
        // Index 10 is AddFile, which takes one value, and index 14 is WebClip, which takes two:
        // the clip file and its URL.
        Assert.Equal(new[] { @"C:\a.png" }, commands[10].Values);
        Assert.Equal(new[] { "http://y/" }, commands[13].Values);
        Assert.Equal(new[] { @"C:\Temp\UrlClip\1\clip.html", "http://z/" }, commands[14].Values);
        Assert.Equal(new[] { @"C:\key.TBS" }, commands[15].Values);
    }

    [Fact]
    public void SendToTakesTheFilesUpToTheNextSwitchAndAValueIsNeverACommand()
    {
        // "shared.tbs" is consumed as /profile's value, so it opens no share file. The trailing
        // /add with no value yields no command.
        var commands = CmdLine.GetCommands(new[] { "/sendto", @"C:\a.txt", @"C:\b.txt", "/show", "/profile", "shared.tbs", "/add" });
        Assert.Equal(new[] { CmdLineAction.SendTo, CmdLineAction.Show }, commands.Select(c => c.Action).ToArray());
        Assert.Equal(new[] { @"C:\a.txt", @"C:\b.txt" }, commands[0].Values);
    }

    [Fact]
    public void EditWithoutALanguageEditsTheShippedDefaults()
    {
        // With nothing after /edit, or only another switch, the shipped default\default folder is
        // edited.
        Assert.Equal(@"default\default", CmdLine.GetEditLanguage(new[] { "/edit" }));
        Assert.Equal(@"default\default", CmdLine.GetEditLanguage(new[] { "/edit", "/nolaunch" }));
        Assert.Equal("ja-JP", CmdLine.GetEditLanguage(new[] { "/EDIT", "ja-JP" }));
    }
}
