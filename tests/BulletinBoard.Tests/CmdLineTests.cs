/*
 * Checks CmdLine's switch lookup, which ignores case, and GetArgValue, which gives the argument
 * after a switch or null when none follows.
 */
using BulletinBoard;
using Xunit;

public class CmdLineTests
{
    [Fact]
    public void SwitchesMatchIgnoringCaseAndTakeTheNextArgumentAsValue()
    {
        var args = new[] { "/PROFILE", "work", "/Edit" };
        Assert.True(CmdLine.IsIncluded(args, CmdLine.CMDLINE_EDIT));
        Assert.False(CmdLine.IsIncluded(args, CmdLine.CMDLINE_KILL));
        Assert.Equal("work", CmdLine.GetArgValue(args, CmdLine.CMDLINE_PROFILE));
        Assert.Null(CmdLine.GetArgValue(new[] { "/profile" }, CmdLine.CMDLINE_PROFILE));
        // A null argument array counts as empty.
        Assert.True(CmdLine.IsEmpty(null));
    }
}
