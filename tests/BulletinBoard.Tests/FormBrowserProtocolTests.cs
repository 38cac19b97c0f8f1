using System;
using System.Reflection;
using System.Runtime.InteropServices;
using BulletinBoard;
using EmbeddedBrowser;
using FormBrowser;
using Xunit;

/// <summary>
/// The WM_COPYDATA messages between the program (FormBrowserConnection) and FormBrowser (webForm).
/// </summary>
public class FormBrowserProtocolTests
{
    delegate string[] StringsFromCopyData(IntPtr lParam, out uint msg);

    // The COPYDATASTRUCT that Interop.SendCopyDataStrings hands to SendMessage (user32, which
    // Mono lacks): the fields as Interop joins them, in UTF-16, with the code as dwData.
    static T WithCopyData<T>(uint code, string[] fields, Func<IntPtr, T> read)
    {
        string text = Interop.JoinCopyDataStrings(fields);
        Interop.COPYDATASTRUCT cd = new Interop.COPYDATASTRUCT { dwData = new UIntPtr(code), cbData = (text.Length + 1) * 2, lpData = Marshal.StringToHGlobalUni(text) };
        IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(cd));
        try
        {
            Marshal.StructureToPtr(cd, p, false);
            return read(p);
        }
        finally
        {
            Marshal.FreeHGlobal(p);
            Marshal.FreeHGlobal(cd.lpData);
        }
    }

    // webForm's own reading of a WM_COPYDATA (it uses nothing of the form, which needs a display).
    static string[] ReadInFormBrowser(IntPtr lParam, out uint code)
    {
        MethodInfo method = typeof(webForm).GetMethod("StringsFromCopyData", BindingFlags.Instance | BindingFlags.NonPublic);
        return ((StringsFromCopyData)Delegate.CreateDelegate(typeof(StringsFromCopyData), null, method))(lParam, out code);
    }

    [Fact]
    public void HostCommandsAreTheFieldsFormBrowserReads()
    {
        uint formBrowserCode = (uint)typeof(webForm).GetField("TMSP_MSG_CODE", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        uint code = 0;

        // webForm takes the width and height of Req_Resize from fields 3 and 4.
        string[] resize = WithCopyData(FormBrowserConnection.TMSP_MSG_CODE, FormBrowserConnection.Fields(Req.Req_Resize, 10, 20, 800, 600), p => ReadInFormBrowser(p, out code));
        Assert.Equal(formBrowserCode, code);
        Assert.Equal(new[] { ((int)Req.Req_Resize).ToString(), "10", "20", "800", "600" }, resize);
    }

    [Fact]
    public void FormBrowserReportsAreTheFieldsTheHostReads()
    {
        FormBrowserConnection connection = new FormBrowserConnection(new IntPtr(7));
        IntPtr browser = new IntPtr(42);

        // webForm's Exitscreen(null) on Escape, and an alert of two lines: the host reads field 1, and fields 1 to 4.
        string[] exit = WithCopyData(1234, new[] { ((int)Req.Req_ExitWebBrowser).ToString(), null }, p => connection.Receive(browser, p));
        Assert.Equal(new[] { ((int)Req.Req_ExitWebBrowser).ToString(), "" }, exit);
        string[] alert = WithCopyData(1234, new[] { ((int)Req.Req_ShowMessage).ToString(), "66", "a\nb\u001Bn", "Caption", "1" }, p => connection.Receive(browser, p));
        Assert.Equal(new[] { ((int)Req.Req_ShowMessage).ToString(), "66", "a\nb\u001Bn", "Caption", "1" }, alert);
        // Commands then go to the window that reported.
        Assert.Equal(browser, connection.BrowserHandle);

        Assert.Null(WithCopyData(1235, new[] { "0" }, p => connection.Receive(IntPtr.Zero, p)));
    }
}
