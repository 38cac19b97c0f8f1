extern alias IconGadgetLib;

using Xunit;
using Functions = IconGadgetLib::LanteRix.Functions;

// The launch-string rules of the icon tile (008's LanteRix.Functions, as IconGadgetGlobal calls
// them) that run without Windows.
public class IconGadgetTests
{
    [Fact]
    public void ALaunchWithoutThe32BitItemFailsEvenWhenA64BitOneIsSet()
    {
        Assert.False(Functions.ExecuteCommandLine3264(null, "", @"C:\x64\app.exe", ""));
    }

    [Fact]
    public void ADmiTokenWithoutAValueStaysInLowerCase()
    {
        // Here WMI gives no value, so only the case of the token changes.
        Assert.Equal("/id=%dmi_uuid% /m=%dmi_manufacturer%",
            Functions.ConvertDMIinParmeter("/id=%Dmi_UUID% /m=%DMI_Manufacturer%"));
    }
}
