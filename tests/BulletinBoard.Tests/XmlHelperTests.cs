/*
 * Checks the XElement extension helpers. Values must be written and read back the same whatever
 * the thread culture. Boolean reading accepts true/false words and integers but returns the
 * supplied default for anything else.
 */
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using Xunit;

public class XmlHelperTests
{
    [Fact]
    public void ValuesWrittenAreReadBackWhateverTheCulture()
    {
        var saved = Thread.CurrentThread.CurrentCulture;
        // German culture formats 1.5 as 1,5, so a round trip here shows writing and reading use a
        // culture-independent format.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var e = new XElement("BoardSettings");
            e.WriteElement("Scale", 1.5);
            e.WriteElement("Scale", 2.25);   // updates the element in place
            e.WriteElement("Hidden", true);
            Assert.Single(e.Elements("Scale"));
            var back = XElement.Parse(e.ToString());
            Assert.Equal(2.25, back.ReadElementDouble("Scale", 0));
            Assert.True(back.ReadElementBool("Hidden", false));
            // A missing element yields the given default.
            Assert.Equal(7, back.ReadElementInt("Missing", 7));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = saved;
        }
    }

    [Fact]
    public void BoolAcceptsWordsAndIntegersAndFallsBackOnAnythingElse()
    {
        var e = XElement.Parse("<a><t>TRUE</t><z>0</z><n>-1</n><y>yes</y></a>");
        Assert.True(e.ReadElementBool("t", false));
        Assert.False(e.ReadElementBool("z", true));
        // Any nonzero integer, including -1, reads as true.
        Assert.True(e.ReadElementBool("n", false));
        // An unrecognised word such as yes returns the default, which the two opposite defaults
        // show.
        Assert.True(e.ReadElementBool("y", true));
        Assert.False(e.ReadElementBool("y", false));
    }
}
