using System;
using System.IO;
using BulletinBoard;
using Xunit;

/// <summary>
/// Configuration and the user folder (DataStore.Profile) are one for the program: the tests that
/// set them run alone, after the others (Box.net's loads a configuration of its own).
/// </summary>
[CollectionDefinition("ProgramState", DisableParallelization = true)]
public class ProgramStateCollection { }

/// <summary>
/// The Configuration.xml shipped beside the program, as App reads it at start-up.
/// </summary>
[Collection("ProgramState")]
public class AppConfigurationTests
{
    [Fact]
    public void TheShippedConfigurationTurnsTheFeaturesOn()
    {
        Configuration.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"));
        Assert.Equal(10000, Configuration.AutoSaveDelay);
        Assert.Equal(300000, Configuration.AutoSyncInterval);
        Assert.Equal("bg_color_5", Configuration.DefaultBackgroundBrushName);
        Assert.True(Configuration.EnableShare);
        Assert.True(Configuration.EnableEvernote);
        Assert.True(string.IsNullOrEmpty(Configuration.BoxNetServer));
    }
}
