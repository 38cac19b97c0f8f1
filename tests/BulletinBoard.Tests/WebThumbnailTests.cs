/*
 * Covers the web thumbnail helper process in two parts. The first writes a dragged link as an
 * internet shortcut file. The second checks that the notification calls the helper makes reach a
 * receiver over .NET Remoting IPC in the order sent. The second test registers a channel,
 * publishes the receiver, calls it through a proxy, and always tears the channel down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using WebThumbnailHelperProcess;
using Xunit;

// The plug-in's factory (archive, restore, V1 conversion) and gadget classes implement WPF-typed
// contract members, so Mono cannot load them: their XML is followed through the code only.
public class WebThumbnailTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "bbtest-" + Guid.NewGuid().ToString("N"));

    public WebThumbnailTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void DraggedLinkBecomesAnInternetShortcut()
    {
        string link = Path.Combine(_dir, "Example.url");
        Assert.True(Helper.CreateShortcut(link, "http://example.org/a?b=1"));
        // The file is a single INI-style section with CRLF line ends and the URL written as given,
        // query included.
        Assert.Equal("[InternetShortcut]\r\nURL=http://example.org/a?b=1\r\n", File.ReadAllText(link));

        // A parent folder that does not exist makes CreateShortcut return false rather than throw.
        Assert.False(Helper.CreateShortcut(Path.Combine(_dir, "missing", "Example.url"), "http://example.org/"));
    }

    class Notify : IWebRendererNotify
    {
        /// <summary>
        /// Each callback is recorded as text, so the test can compare both order and arguments.
        /// </summary>
        public List<string> Calls = new List<string>();
        public void OnWebRendererTitle(string title) { Calls.Add("title " + title); }
        public void OnWebRendererUpdate(int width, int height, int stride, byte[] data) { Calls.Add("update " + width + "x" + height + " " + stride + " " + data.Length); }
        public void OnWebRendererComplete() { Calls.Add("complete"); }
        public void OnWebRendererProgress(int permil) { Calls.Add("progress " + permil); }
        public void OnWebRendererStateChanged(State state) { Calls.Add("state " + state); }
    }

    [Fact]
    public void HelpersCallsReachTheGadgetOverIpc()
    {
        // The GUID makes the port name unique, so separate runs do not collide on the same IPC
        // port.
        string port = "WebThumbnailTest_" + Guid.NewGuid().ToString("N");
        IDictionary prop = new Hashtable();
        prop["name"] = port;
        prop["portName"] = port;
        var channel = new IpcChannel(prop, null, null);
        ChannelServices.RegisterChannel(channel, false);
        var notify = new Notify();
        var receiver = new WebRendererReceiver(notify);
        try
        {
            // The receiver is published under a URI on the channel, so the proxy calls it across
            // the channel rather than directly.
            RemotingServices.Marshal(receiver, "WebRendererReceiver", typeof(WebRendererReceiver));
            var remote = (IWebRendererNotify)Activator.GetObject(typeof(WebRendererReceiver), "ipc://" + port + "/WebRendererReceiver");

            remote.OnWebRendererStateChanged(State.NAVIGATING);
            remote.OnWebRendererTitle("Example");
            remote.OnWebRendererUpdate(2, 1, 8, new byte[8]);
            remote.OnWebRendererComplete();

            // The four calls arrive in the order sent, and the byte array keeps its length of 8
            // across marshalling.
            Assert.Equal(new[] { "state NAVIGATING", "title Example", "update 2x1 8 8", "complete" }, notify.Calls);
        }
        finally
        {
            // Both steps sit in finally so the published receiver and the port are released even
            // when an assert fails.
            RemotingServices.Disconnect(receiver);
            ChannelServices.UnregisterChannel(channel);
        }
    }
}
