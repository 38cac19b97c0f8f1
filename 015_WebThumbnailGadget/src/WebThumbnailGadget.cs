/*
 * A WPF bulletin-board gadget that shows a web page either as a rendered thumbnail or as a fixed
 * icon, and stores its URL, title, mode and cache file name as XML. To render, it launches a
 * helper executable for each connection and talks to it over a .NET Remoting IPC channel: it calls
 * the helper's WebRendererService, and the helper calls back into a WebRendererReceiver that
 * forwards to this class's IWebRendererNotify methods. A static semaphore sized from configuration
 * limits how many gadgets can hold a rendering connection at once. serverstate moves from FINISH
 * through CONNECTING (and INIT) to CONNECTED, then back to FINISH; a new connection starts only
 * from FINISH, and ServerDisconnect tears the session down on a background worker. Each received
 * bitmap becomes the thumbnail, restarts an inactivity timer and schedules a PNG save to gadget
 * storage, which Serialize, unpinning and destroying flush first.
 */
namespace WebThumbnailGadget
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Remoting.Channels.Http;
    using System.Runtime.Remoting.Lifetime;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Collections;
    using System.ComponentModel;
    using WebThumbnailHelperProcess;
    using BulletinBoard.Gadget;
    using System.Windows.Input;
    using System.Xml.Linq;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Linq;

    public partial class WebThumbnailGadget : UserControl, IGadget, IWebRendererNotify, IGadgetDragDrop, IGadgetContextMenu, IGadgetConvertToNote
    {

        /// <summary>
        /// Carries width, height, stride and pixel bytes from a remoting thread to the UI thread
        /// through Dispatcher.Invoke.
        /// </summary>
        private delegate void ChangeBitmapDelegate(int x, int y, int stride, byte[] data);
        /// <summary>
        /// The static exchanger and semaphore are created by the first instance and reused by every
        /// later one. The semaphore's size therefore comes from whatever WTConfigulation held when
        /// the first gadget was built. Each instance starts idle, with FINISH set and isConnecting
        /// signalled, so the first ConnectServer can proceed. No rendering starts here; that waits
        /// for OpenURL or Reload.
        /// </summary>
        public WebThumbnailGadget(XElement xmlElement, IGadgetStorage storage, double width, double height)
        {

            MyDebug.Enter();
            
            // Must run before the semaphore is created, because MaxServeres sizes it.
            WTConfigulation.Load();
            
            // The constructor of the exchanger hooks AppDomain.AssemblyResolve, so the null check
            // keeps that handler from being added again by later gadgets.
            if (exchanger == null)
            {
                exchanger = new ThumbnailExchanger();
            }

            if (semaphore == null)
            {
                // The initial and maximum counts are equal, so at most MaxServeres gadgets can be
                // past the wait in ConnectServerThread at the same time.
                semaphore = new Semaphore(WTConfigulation.MaxServeres, WTConfigulation.MaxServeres);
            }

            _storage = storage;

            InitializeComponent();
            this.ContextMenuOpening += new ContextMenuEventHandler(WebThumbnailGadget_ContextMenuOpening);
            // FINISH is the idle state; ConnectServer and Reload proceed only from it.
            serverstate = ServerState.FINISH;
            // Signalled means no connection worker is running. ConnectServer resets it, and
            // CancelServerThread waits on it before it tears the channel down.
            isConnecting = new ManualResetEvent(true);

            this.Width = width;
            this.Height = height;

            _isthumbnail = true;
            _cachefile = null;
            if (xmlElement != null)
            {
                LoadXml(xmlElement);

                // A restored gadget with no cache file has no image to show, so it drops to icon
                // mode even when ISTHUMBNAIL read True.
                if ( _cachefile == null )
                {
                    MyDebug.WriteLine("No cachefile, turn to icon mode");
                    _isthumbnail = false;
                }
            }
        }

        ~WebThumbnailGadget()
        {
        }

        #region URL & Title

        string _url;
        string _title;
        /// <summary>
        /// Name of the cached PNG inside gadget storage. Null means nothing has been saved yet, and
        /// that decides the icon fallback, whether CACHEFILE is written, the note content versus
        /// resource, and whether OnDestroy deletes a file.
        /// </summary>
        string _cachefile;

        /// <summary>
        /// Stores the URL and starts an asynchronous connection, then returns before any page is
        /// rendered. The catch only sees errors thrown while starting the worker. Errors inside the
        /// worker arrive later in ConnectServerComplete.
        /// </summary>
        public void OpenURL(string url)
        {
            MyDebug.Enter();
            try
            {
                _url = url;
                ConnectServer(url);

            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex);
                // A cache file means an older thumbnail can still be shown, so only a gadget
                // without one falls back to the icon.
                if (_cachefile == null)
                {
                    MyDebug.WriteLine("Failed to get the thumbnail, turn to icon mode");
                    SetThumbnailMode(false);
                }
            }            
        }

        /// <summary>
        /// Unlike SwitchToThumbnail and SwitchToIcon, this also tells the board that a setting
        /// changed, so the new ISTHUMBNAIL value gets saved.
        /// </summary>
        public void SetThumbnailMode(bool isthumbnail)
        {
            MyDebug.Enter();
            _isthumbnail = isthumbnail;
            // The factory renders before the board pins the gadget, so a failure can come first.
            if (_bulletinboard != null)
            {
                _bulletinboard.OnGadgetSettingUpdated(this);
            }
            Redraw();
        }

        /// <summary>
        /// Ignored while a session is active, so repeated reloads or double clicks do not start
        /// overlapping workers.
        /// </summary>
        public void Reload()
        {
            MyDebug.Enter();
            if (this.serverstate != ServerState.FINISH)
            {
                MyDebug.WriteLine("Not State=FINISH");
                return;
            }

            try
            {
                OpenURL(_url);

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                if (_cachefile == null)
                {
                    MyDebug.WriteLine("Failed to get the thumbnail, turn to icon mode");
                    SetThumbnailMode(false);
                }
            }
        }

        /// <summary>
        /// Refreshes the thumbnail and opens the URL through the shell. With the .NET Framework
        /// default of UseShellExecute = true, the system's handler for the URL is used. A failed
        /// launch is ignored.
        /// </summary>
        public void Open()
        {
            MyDebug.Enter();
            Reload();

            try
            {
                ProcessStartInfo info = new ProcessStartInfo(_url);
                Process.Start(info);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Needs the gadget to be pinned, because _bulletinboard is only set in OnPinned.
        /// </summary>
        public void Delete()
        {
            MyDebug.Enter();
            _bulletinboard.UnpinGadget(this);
        }

        public bool IsThumbnail()
        {
            MyDebug.Enter();
            return _isthumbnail;
        }

        /// <summary>
        /// Changes only the display; the board is not notified, so the saved mode changes only at
        /// the next Serialize.
        /// </summary>
        public void SwitchToThumbnail()
        {
            MyDebug.Enter();
            _isthumbnail = true;
            Redraw();
        }

        public void SwitchToIcon()
        {
            MyDebug.Enter();
            _isthumbnail = false;
            Redraw();
        }
        #endregion


        #region Serializing

        /// <summary>
        /// Reads four optional child elements. A missing URL or TITLE becomes an empty string, and
        /// a missing CACHEFILE leaves _cachefile null. Only the exact text "True" selects thumbnail
        /// mode, so a missing element or "true" in lower case both give icon mode.
        /// </summary>
        private void LoadXml(XElement xmlElement)
        {
            MyDebug.Enter();

            string url, title, isthumbnail;
            XElement element, element2;

            element = XmlHelper.SelectSingleNode(xmlElement, "URL");
            if (element != null)
            {
                url = element.Value;
            }
            else
            {
                url = "";
            }

            element2 = XmlHelper.SelectSingleNode(xmlElement, "TITLE");
            if (element2 != null)
            {
                title = element2.Value;
            }
            else
            {
                title = "";
            }

            XElement element3 = XmlHelper.SelectSingleNode(xmlElement, "ISTHUMBNAIL");
            if (element3 != null)
            {
                isthumbnail = element3.Value;
            }
            else
            {
                isthumbnail = "False";
            }

            XElement element4 = XmlHelper.SelectSingleNode(xmlElement, "CACHEFILE");
            if (element4 != null)
            {
                this._cachefile = element4.Value;
            }
            else
            {
                this._cachefile = null;
            }

            // SetURL only stores the values; nothing is drawn or rendered from here.
            SetURL(url, title, (isthumbnail == "True"));
        }

        /// <summary>
        /// Writes the element names LoadXml reads back. The mode is written as "True"/"False" to
        /// match its exact comparison. CACHEFILE is written only when a file exists, so a reload
        /// sees null and picks icon mode.
        /// </summary>
        private void SaveXml(XElement xmlElement)
        {
            MyDebug.Enter();

            XmlHelper.AppendChild(xmlElement, CreateTextElement(xmlElement, "URL", _url));
            XmlHelper.AppendChild(xmlElement, CreateTextElement(xmlElement, "TITLE", _title));
            XmlHelper.AppendChild(xmlElement, CreateTextElement(xmlElement, "ISTHUMBNAIL", _isthumbnail ? "True" : "False"));

            if ( this._cachefile != null)
            {
                XmlHelper.AppendChild(xmlElement, CreateTextElement(xmlElement, "CACHEFILE", this._cachefile));
            }
        }

        /// <summary>
        /// XElement ignores null content, so a null title is saved as an empty TITLE element and
        /// reads back as "".
        /// </summary>
        private XElement CreateTextElement(XElement element, string name, string value)
        {
            XElement newElement = new XElement(name, value);
            return newElement;
        }
        #endregion

        #region IPC Connection & Controlling

        /// <summary>
        /// Remoting proxy to the helper's WebRendererService for the current connection.
        /// Activator.GetObject creates it without contacting the helper.
        /// </summary>
        private WebRendererService serv;
        /// <summary>
        /// Callback object marshaled on clientchannel. CancelServerThread disconnects it and sets
        /// it to null.
        /// </summary>
        private WebRendererReceiver recv;
        /// <summary>
        /// The IPC channel registered for the current connection; unregistered and set to null
        /// during teardown.
        /// </summary>
        private IpcChannel clientchannel;
        private ServerState serverstate;
        DispatcherTimer server_timeout_timer;
        /// <summary>
        /// True while this instance holds a semaphore slot. It is set in ConnectServerThread and
        /// cleared, with the release, only in CancelServerThread.
        /// </summary>
        private bool isHaveSemaphore;
        private BackgroundWorker connect_worker;
        private ManualResetEvent isConnecting;

        /// <summary>
        /// InitializeServer sets INIT on the worker thread while the UI side has already set
        /// CONNECTING. Both count as busy, because the guards test only for FINISH.
        /// </summary>
        private enum ServerState
        {
            INIT,
            CONNECTING, 
            CONNECTED,
            FINISH
        }


        private void InitializeServer(string servicename)
        {
            MyDebug.Enter();

            serverstate = ServerState.INIT;

            string modulepath;
            string gadgetdir;
            string helper;
            string helperpath;
          
            modulepath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            gadgetdir = System.IO.Path.GetDirectoryName(modulepath);
            helper = "WebThumbnailHelperProcess.exe";
            helperpath = gadgetdir + @"\" + helper;

            string arg;
            // The quotes keep a gadget directory with spaces in it as a single argument.
            arg = String.Format("{0} {1}", "\"" + helperpath + "\"", servicename);
            Helper.RunHelperProcess(arg);

            MyDebug.WriteLine("Ipc channel initialize");
            BinaryServerFormatterSinkProvider serverprov = new BinaryServerFormatterSinkProvider();
            // The server sink handles the calls the helper makes back into recv over this same
            // channel.
            serverprov.TypeFilterLevel = TypeFilterLevel.Low;
            BinaryClientFormatterSinkProvider cliefprov = new BinaryClientFormatterSinkProvider();

            string portname = String.Format("WebThumbnailClient_{0}", servicename);
            string channelname = String.Format("ipc {0}", servicename);

            IDictionary prop = new Hashtable();
            prop = new Hashtable();
            prop["name"] = channelname;
            prop["portName"] = portname;
            // Limits who may connect to this channel's port to the current Windows account.
            prop["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
            // One channel serves as both client (calls to the helper) and server (callbacks to
            // recv). Its unique name and port let a new connection register while an older one is
            // still being torn down.
            IpcChannel clientch = new IpcChannel(prop, cliefprov, serverprov);
            ChannelServices.RegisterChannel(clientch, false);
            clientchannel = clientch;
            string url = String.Format("ipc://WebThumbnailServer_{0}/WebRendererService", servicename);
            serv = (WebRendererService)Activator.GetObject(typeof(WebRendererService), url);
        }       

        /// <summary>
        /// Guarded on FINISH and moved to CONNECTING immediately, so a second call made before the
        /// worker finishes returns at once. isConnecting is reset before the worker starts, so a
        /// teardown that follows waits for this worker. Every call replaces connect_worker, and
        /// CancelServerThread later cancels whichever worker is stored there.
        /// </summary>
        private void ConnectServer(string url)
        {

            MyDebug.Enter();
            if (serverstate != ServerState.FINISH)
            {
                MyDebug.WriteLine("State is not Finish");
                return;
            }

            serverstate = ServerState.CONNECTING;   

            MyDebug.Enter();
            isConnecting.Reset();
            connect_worker = new BackgroundWorker();
            connect_worker.DoWork += new DoWorkEventHandler(ConnectServerThread);
            connect_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectServerComplete);
            connect_worker.WorkerSupportsCancellation = true;
            connect_worker.RunWorkerAsync(url);
        }


        /// <summary>
        /// Runs on the thread that started the worker, which is the UI thread when it came from
        /// OpenURL. isConnecting is set first so a waiting CancelServerThread is released on every
        /// path. If a disconnect already set FINISH, for example because it cancelled the worker
        /// during the semaphore wait, nothing more is done. On a reported cancellation or error, it
        /// falls back to the icon if no bitmap ever arrived and disconnects. On success it marks
        /// the session CONNECTED and starts the inactivity timer.
        /// </summary>
        private void ConnectServerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            MyDebug.Enter();

            try
            {
                isConnecting.Set();

                if (serverstate == ServerState.FINISH)
                {
                    MyDebug.WriteLine("Already FINISH");
                    return;
                }

                if (e.Cancelled)  
                {
                    if (thumbnaildata == null)
                    {
                        //thumbnail is null so use the icon instead
                        MyDebug.WriteLine("Failed to get the thumbnail, turn to icon mode");
                        SetThumbnailMode(false);
                    }

                    ServerDisconnect();
                }
                else if (e.Error != null)
                {
                    if (thumbnaildata == null)
                    {
                        //thumbnail is null so use the icon instead
                        MyDebug.WriteLine("Failed to get the thumbnail, turn to icon mode");
                        SetThumbnailMode(false);
                    }

                    ServerDisconnect();
                    // Rethrown only to reach the catch below, which logs it.
                    throw e.Error;
                }
                else
                {
                    //finish initializen
                    serverstate = ServerState.CONNECTED;
                    MyDebug.WriteLine("ServerState = CONNECTED");

                    // If no bitmap arrives within ServerConnectTimeout seconds, serverTimeOut ends
                    // the session.
                    RestartServerTimer(WTConfigulation.ServerConnectTimeout);
                }
            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Runs on the worker thread. It waits for a semaphore slot in one-second steps, up to
        /// ServerSemaphoreTimeout steps, and checks for cancellation between steps. A value of 30
        /// therefore waits about 30 seconds. A timeout throws, which ConnectServerComplete receives
        /// as e.Error. After the slot is taken, the method starts the helper, publishes the
        /// receiver and asks the helper to render the URL, passing the receiver's address for
        /// callbacks.
        /// </summary>
        private void ConnectServerThread(object sender, DoWorkEventArgs de)
        {
            MyDebug.Enter();
           
            if (isHaveSemaphore)
            {
                // Taking a second slot while this instance still holds one would leave a slot that
                // nothing releases.
                throw new System.Exception();
            }

            bool isSucceedToGetSemaphore = false;
            for (int i = 0; i < WTConfigulation.ServerSemaphoreTimeout; i++ )
            {
                isSucceedToGetSemaphore = semaphore.WaitOne(1000);
                if ( isSucceedToGetSemaphore )
                {
                    break;
                }
                else
                {
                    if ( connect_worker.CancellationPending )
                    {
                        MyDebug.WriteLine("ConnectServerThread Cancel");
                        return;
                    }
                }
            }

            if (!isSucceedToGetSemaphore)
            {
                MyDebug.WriteLine("Semaphore timeout");                
                throw new System.Exception();
            }
            
            // From here on the slot belongs to this instance until CancelServerThread releases it.
            isHaveSemaphore = true;
            MyDebug.WriteLine("Enter Semaphore");

            string url = (string)de.Argument;
            // The "N" format gives 32 hex digits with no hyphens. That keeps the service, port and
            // receiver names unique for each connection, and valid inside the IPC port names and
            // URLs built from them.
            Guid my_guid = Guid.NewGuid();


            string instancename = String.Format("Instance{0}", my_guid.ToString("N"));
            string remote_name = String.Format("WebRendererReceiver{0}", my_guid.ToString("N"));
            InitializeServer(instancename);

            // The receiver is handed this gadget as its notify target, so helper callbacks reach
            // the OnWebRenderer* methods.
            recv = new WebRendererReceiver(this);
            recv.SetNotify(this);
            RemotingServices.Marshal(recv, remote_name, typeof(WebRendererReceiver));

            IpcChannel server_ch = clientchannel;
            ChannelDataStore cds = (ChannelDataStore)server_ch.ChannelData;
            // The channel's first URI, joined by "/" to the receiver's name, forms the callback
            // address the helper is given.
            string chname = cds.ChannelUris[0];
            string fullpath = String.Format("{0}/{1}", chname, remote_name);

            MyDebug.WriteLine("call RenderURL");
            // Up to five attempts 100 ms apart, about half a second in all, give the freshly
            // launched helper time to start listening. Every failure is swallowed, so if all five
            // fail the worker still completes normally, the session becomes CONNECTED, and the
            // inactivity timer later ends it.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(100);
                try
                {
                    serv.RenderURL(url, fullpath);
                    break;
                }
                catch
                {
                }
                MyDebug.WriteLine("Retry");
            }
        }

        /// <summary>
        /// Called on the UI thread by the connection completion, the inactivity timer, renderer
        /// completion, unpinning and destroying. It clears isRetryAfterCancel first, which is why
        /// serverTimeOut arms that flag only after calling this. FINISH is set right away, but the
        /// teardown, which can block for up to a minute, runs on a separate worker. A second call
        /// finds FINISH and does nothing.
        /// </summary>
        private void ServerDisconnect()
        {
            
            MyDebug.Enter();
            isRetryAfterCancel = false;

            try
            {
                EndServerTimer();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
       
            try
            {
                if (serverstate != ServerState.FINISH)
                {
                    serverstate = ServerState.FINISH;
                    MyDebug.WriteLine("ServerState = FINISH");
                    try
                    {
                        BackgroundWorker cancel_worker = new BackgroundWorker();
                        cancel_worker.DoWork += new DoWorkEventHandler(CancelServerThread);
                        cancel_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CancelServerComplete);
                        cancel_worker.RunWorkerAsync(this.serv);
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }
                else
                {
                    MyDebug.WriteLine("Already FINISH");
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Tears down in a fixed order: cancel and wait for the connection worker, so it is no
        /// longer registering the channel or receiver; ask the helper to cancel; disconnect the
        /// receiver and unregister the channel; and release the semaphore slot last, so another
        /// gadget can connect. Each step has its own try, so a failure in an earlier step cannot
        /// skip the release.
        /// </summary>
        private void CancelServerThread(object sender, DoWorkEventArgs de)
        {

            MyDebug.Enter();
            
            try
            {
                connect_worker.CancelAsync();
                // Released by ConnectServerComplete on the UI thread. The wait gives up after 60
                // seconds and teardown continues anyway.
                isConnecting.WaitOne(60000);
                MyDebug.WriteLine("Background worker Cancel ok");
            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex);
            }

            try
            {
                if (this.serv != null)
                {
                    serv.Cancel();                    
                }
            }
            catch (RemotingException ex)
            {
                MyDebug.WriteLine(ex);
            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex);
            }

            try
            {
                // Each connection registers its own channel and receiver.
                if (recv != null)
                {
                    RemotingServices.Disconnect(recv);
                    recv = null;
                }
                if (clientchannel != null)
                {
                    ChannelServices.UnregisterChannel(clientchannel);
                    clientchannel = null;
                }
            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex);
            }

            try
            {
                if (isHaveSemaphore)
                {
                    isHaveSemaphore = false;
                    // isHaveSemaphore is cleared before the release, so a repeated teardown cannot
                    // release the same slot twice.
                    semaphore.Release();
                }
            }
            catch ( Exception ex )
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Replaces any running timer with a new one, so each call restarts the full countdown.
        /// ChangeBitmap calls it on every frame, which makes it an inactivity timeout. The interval
        /// is in whole seconds.
        /// </summary>
        private void RestartServerTimer(int second)
        {
            if (server_timeout_timer != null)
            {
                server_timeout_timer.Stop();
            }
            
            server_timeout_timer = new DispatcherTimer();
            server_timeout_timer.Tick += new EventHandler(serverTimeOut);
            server_timeout_timer.Interval = new TimeSpan(0, 0, second);
            server_timeout_timer.Start();
        }
        /// <summary>
        /// Setting the timer to null lets the next RestartServerTimer create a fresh one.
        /// </summary>
        private void EndServerTimer()
        {
            if (server_timeout_timer != null)
            {
                server_timeout_timer.Stop();
                server_timeout_timer = null;
            }

        }

        /// <summary>
        /// Nothing in this class sets it back to false, so each gadget instance gets at most one
        /// timeout retry.
        /// </summary>
        private bool isRetry = false;
        /// <summary>
        /// Runs on the UI thread when no bitmap has arrived for ServerConnectTimeout seconds. If
        /// none ever arrived, the first timeout switches to icon mode, disconnects, switches
        /// thumbnail mode back on (still showing the icon, since there is no data) and arms the
        /// retry that CancelServerComplete performs. A second timeout without data switches to icon
        /// mode and stops. When a bitmap exists, the session simply ends and the thumbnail stays.
        /// </summary>
        private void serverTimeOut(object o, EventArgs e)
        {
            MyDebug.Enter();

            if (thumbnaildata == null)
            {
                //thumbnail is null so use the icon instead
                MyDebug.WriteLine("Server timeout and no thumbnaildata, turn to icon mode");
                SetThumbnailMode(false);
            }

            ServerDisconnect();

            if (  thumbnaildata == null && !isRetry )
            {
                MyDebug.WriteLine("Retry - last chance");
                isRetry = true ;

                SetThumbnailMode(true);
                // Set only after ServerDisconnect, because ServerDisconnect clears this flag.
                isRetryAfterCancel = true;
            }
        }

        private bool isRetryAfterCancel = false;
        private void CancelServerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The retry connects only once the cancelled connection has let go of the worker,
            // the service and the semaphore.
            if (isRetryAfterCancel)
            {
                // Cleared before Reload, so a later teardown completing does not reload again.
                isRetryAfterCancel = false;
                Reload();
            }
        }

        #endregion

        #region IWebRendererNotify   
        /// <summary>
        /// Called by the helper through the receiver on a remoting thread. Invoke blocks that call
        /// until the UI thread has run ChangeTitle. Exceptions are logged here so they are not sent
        /// back to the helper.
        /// </summary>
        public void OnWebRendererTitle(string title)
        {
            try
            {
                MyDebug.Enter();
                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ChangeTitleDelegate(ChangeTitle), title);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.ToString());
            }
        }

        private delegate void ChangeTitleDelegate(string title);

        /// <summary>
        /// Notifying the board lets the new title be saved; the tooltip also reads _title.
        /// </summary>
        private void ChangeTitle(string title)
        {
            MyDebug.Enter();
            _title = title;
            if (_bulletinboard != null)
            {
                _bulletinboard.OnGadgetSettingUpdated(this);
            }
            MyDebug.WriteLine("End ChangeTitle");
        }

        /// <summary>
        /// True while a frame is being handed to the UI thread. A frame that arrives on another
        /// remoting thread in that time is dropped, not queued. It is cleared at the end of
        /// ChangeBitmap, or in the catch if the hand-off throws.
        /// </summary>
        private bool UpdateIssueing;

        public void OnWebRendererUpdate(int width, int height, int stride, byte[] data)
        {
            try
            {
                if (UpdateIssueing)
                {
                    MyDebug.WriteLine("Issueing, return");
                    return;
                }
                UpdateIssueing = true;

                // Clone copies the pixel bytes, so the UI thread works on its own buffer.
                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ChangeBitmapDelegate(ChangeBitmap), width, height, stride, data.Clone());
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.ToString());
                UpdateIssueing = false;
            }
        }

        /// <summary>
        /// Builds a 96-dpi Bgr24 bitmap, which uses 3 bytes per pixel. stride must be at least
        /// width × 3 and data at least stride × height: a 200×150 frame needs a stride of at least
        /// 600 bytes and at least 90,000 bytes in all. The frame becomes the thumbnail, a save is
        /// scheduled, and the inactivity timer restarts while the session is still open.
        /// </summary>
        private void ChangeBitmap(int x, int y, int stride, byte[] data)
        {
            BitmapSource bitmap = BitmapSource.Create(x, y, 96, 96, PixelFormats.Bgr24, null, data, stride);
            SendCache(bitmap);
            this.Redraw();

            if (this.serverstate != ServerState.FINISH)
            {
                this.RestartServerTimer(WTConfigulation.ServerConnectTimeout);
            }

            UpdateIssueing = false;
        }

        /// <summary>
        /// The helper reports the page as finished. The session ends on the UI thread and the
        /// semaphore slot is freed, while the last received thumbnail stays on screen.
        /// </summary>
        public void OnWebRendererComplete()
        {
            try
            {
                MyDebug.Enter();
                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new RendererCompleteDelegate(RendererComplete));
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.ToString());
            }
        }

        private delegate void RendererCompleteDelegate();

        public void RendererComplete()
        {
            MyDebug.Enter();
            try
            {
                ServerDisconnect();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Progress reports are accepted and ignored.
        /// </summary>
        public void OnWebRendererProgress(int permil)
        {
        }

        public void OnWebRendererStateChanged(State state)
        {
            try
            {
                MyDebug.Enter();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex.ToString());
            }
        }


        #endregion

        /// <summary>
        /// Only stores the values; nothing is drawn, saved or rendered here.
        /// </summary>
        public void SetURL(string url, string title, bool isthumbnail)
        {
            MyDebug.Enter();

            _url = url;
            _title = title;
            _isthumbnail = isthumbnail;
        }

        #region Drawing
        /// <summary>
        /// The chosen display mode. A thumbnail is actually shown only when thumbnaildata also
        /// holds a bitmap.
        /// </summary>
        bool _isthumbnail;

        /// <summary>
        /// Null until OnPinned. Delete, SaveCache and GetDragDropDataObject use it without a check.
        /// </summary>
        IBulletinBoard _bulletinboard;

        /// <summary>
        /// The "icon" resource is shown in icon mode, and also in thumbnail mode while no bitmap
        /// has been received or loaded yet.
        /// </summary>
        private void Redraw()
        {
            if (_isthumbnail)
            {
                if (thumbnaildata != null)
                {
                    this.image1.Source = thumbnaildata;
                }
                else
                {
                    this.image1.Source = this.FindResource("icon") as BitmapImage;
                }

            }
            else
            {
                this.image1.Source = this.FindResource("icon") as BitmapImage;
            }
        }
        #endregion

        #region ContextMenu
        private void WebThumbnailGadget_ContextMenuOpening(object o, ContextMenuEventArgs e)
        {
            // The menu items come from GetCustomMenuItems, which the board may call after this.
            if (this._contextmenu != null)
            {
                this._contextmenu.SetThumbnailMenu(_isthumbnail);
            }
        }
        #endregion


        #region Cache

        /// <summary>
        /// Static, so one count is shared by every gadget instance in the AppDomain.
        /// </summary>
        private static Semaphore semaphore;

        /// <summary>
        /// Each new frame restarts the 10-second countdown, so frequent frames push the save back.
        /// Frames at 0, 4 and 8 seconds lead to one save at about 18 seconds, unless CleanupCache
        /// flushes sooner.
        /// </summary>
        private void SendCache(BitmapSource thumbnail)
        {
            this.thumbnaildata = thumbnail;
            this.requirecachesave = true;

            if (savingcache_timeout_timer != null)
            {
                savingcache_timeout_timer.Stop();
            }

            savingcache_timeout_timer = new DispatcherTimer();
            savingcache_timeout_timer.Tick += new EventHandler(cacheTimeOut);
            savingcache_timeout_timer.Interval = new TimeSpan(0, 0, 10 );
            savingcache_timeout_timer.Start();
        }

        /// <summary>
        /// Stops and drops its own timer after the first tick, so it saves once per countdown.
        /// </summary>
        private void cacheTimeOut(object sender, EventArgs e)
        {
            MyDebug.Enter();
            if (this.requirecachesave)
            {
                SaveCache();
                this.requirecachesave = false;
            }

            savingcache_timeout_timer.Stop();
            savingcache_timeout_timer = null;
        }

        /// <summary>
        /// Saves synchronously when a newer bitmap is pending, and stops the timer so it cannot
        /// save again afterwards.
        /// </summary>
        private void CleanupCache()
        {
            MyDebug.Enter();
            if (this.savingcache_timeout_timer != null)
            {
                savingcache_timeout_timer.Stop();
                savingcache_timeout_timer = null;
            }

            if (this.requirecachesave)
            {
                SaveCache();
                this.requirecachesave = false;
            }
        }

        /// <summary>
        /// BitmapCacheOption.OnLoad decodes the pixels before the stream is disposed. Any failure,
        /// such as a missing file or bad data, returns false, and OnPinned then switches to icon
        /// mode.
        /// </summary>
        private bool LoadCache()
        {
            MyDebug.Enter();
            try
            {
                string filename = this._cachefile;
                using (Stream stream = _storage.OpenRead(filename))
                {                    
                    PngBitmapDecoder decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    thumbnaildata = decoder.Frames[0];
                    Redraw();
                }        
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first save picks a file name and notifies the board, so CACHEFILE is included the
        /// next time the gadget is serialized. Later saves overwrite that same name. The PNG is
        /// encoded into memory and then passed to storage.
        /// </summary>
        private void SaveCache()
        {
            MyDebug.Enter();
            
            if (_cachefile == null)
            {          
                string new_file = GetNewThumbnailFilename(_storage);
                if (new_file != null)
                {
                    _cachefile = new_file;
                    _bulletinboard.OnGadgetSettingUpdated(this);
                }
            }

            if (_cachefile != null)
            {
                string filename = this._cachefile;
                using (Stream stream = new MemoryStream())
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(thumbnaildata));
                    encoder.Save(stream);
                    _storage.Create(filename, stream);
                }
            }
        }

    

        /// <summary>
        /// Resolves the cache name against the folder of the given XML path: "board\data.xml" with
        /// "WebThumbnail.png" gives "board\WebThumbnail.png".
        /// </summary>
        public static string BuildFilePath(string xml, string cachefile)
        {
            string dir = Path.GetDirectoryName(xml);
            return Path.Combine(dir, cachefile);
        }

        /// <summary>
        /// Returns a bare file name, not a path. It tries prefix + extension first, then numbered
        /// names from 0 upward: if "News.url" exists, it tries "News0.url", then "News1.url", and
        /// so on. It returns null only when no free numbered name is found.
        /// </summary>
        public string CreateUniqueFileName(string dir, string prefix, string extension)
        {
            MyDebug.Enter();

            string file = prefix + extension;
            string fullpath = Path.Combine(dir, file);

            if (!File.Exists(fullpath))
            {
                return file;
            }

            for (int i = 0; i < int.MaxValue; i++)
            {
                file = prefix + i.ToString() + extension;
                fullpath = Path.Combine(dir, file);
                if (!File.Exists(fullpath))
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the same constant name on every call.
        /// </summary>
        public static string GetNewThumbnailFilename(IGadgetStorage storage)
        {
            return "WebThumbnail.png";
        }

        /// <summary>
        /// Replaces the characters that Windows file names do not allow with underscores. A title
        /// of "A/B: C?" becomes "A_B_ C_", and the file "A_B_ C_.url" is used unless that name is
        /// taken. Returns the full path of the shortcut, or null when Helper.CreateShortcut reports
        /// failure.
        /// </summary>
        private string CreateLink(String originalPath, string title, string dir)
        {

            MyDebug.Enter();

            string validFilename;
            string linkpath;
            
            // A new link has no title until its page has loaded.
            validFilename = title ?? "";
            validFilename = validFilename.Replace('*', '_');
            validFilename = validFilename.Replace('|', '_');
            validFilename = validFilename.Replace('\'', '_');
            validFilename = validFilename.Replace('\"', '_');
            validFilename = validFilename.Replace(':', '_');
            validFilename = validFilename.Replace('/', '_');
            validFilename = validFilename.Replace('<', '_');
            validFilename = validFilename.Replace('>', '_');
            validFilename = validFilename.Replace('\\', '_');
            validFilename = validFilename.Replace('?', '_');

            string file = CreateUniqueFileName(dir, validFilename, ".url");
            linkpath = Path.Combine(dir, file);

            if (Helper.CreateShortcut(linkpath, originalPath))
            {
                return linkpath;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// True when thumbnaildata is newer than the saved PNG.
        /// </summary>
        bool requirecachesave;
        DispatcherTimer savingcache_timeout_timer;
        /// <summary>
        /// The latest received or loaded bitmap. Null means none so far, which drives the icon
        /// fallback in Redraw and the timeout retry.
        /// </summary>
        BitmapSource thumbnaildata;

        #endregion

        #region for Gadget


        /// <summary>
        /// Kept for the AssemblyResolve hook its constructor installs.
        /// </summary>
        static ThumbnailExchanger exchanger;

        IGadgetStorage _storage;
        /// <summary>
        /// Rebuilt on every call to GetCustomMenuItems; null before the first call.
        /// </summary>
        ContextMenu_1 _contextmenu;

        public System.Windows.FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(WebThumbnailGadget).FullName;
        }

        public bool IsWidthResizable()
        {
            return true;
        }
        public bool IsHeightResizable()
        {
            return true;
        }

        public BulletinBoard.Gadget.ResizeType IsResizable()
        {
            return BulletinBoard.Gadget.ResizeType.FREELY;
        }

        public bool IsRotatable()
        {
            return true;
        }

        public bool HasTooltip()
        {
            return true;
        }

        /// <summary>
        /// Shows the title and URL on two lines. When there is no title, it shows an application
        /// resource string and then the URL.
        /// </summary>
        public string GetTooltipText()
        {
            if (_title != null && _title != "")
            {
                return _title + "\r\n" + _url;
            }
            else
            {
                return (String)Application.Current.FindResource("WEBTHUMB_DEFAULT_TOOLTIP") + "\r\n" + _url;
            }
        }

        public bool IsDraggable(System.Windows.Point pointOnGadget)
        {
            return true;
        }

        public bool IsSerializable()
        {
            return true;
        }

        /// <summary>
        /// 「開いた」ことになる時に呼ばれます。
        /// </summary>
        public void OnDoubleClick(System.Windows.Point pointOnGadget)
        {
            Open();
        }

        /// <summary>
        /// 複数インスタンスを同時に実行する場合、
        /// 他のインスタンスにも同じメソッドが呼ばれるので注意してください。
        /// </summary>
        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
            MyDebug.Enter();

            this.CleanupCache();
            SaveXml(xmlElement);
        }

        /// <summary>
        /// The board is stored first, because LoadCache and SetThumbnailMode may notify it. Pinning
        /// does not start rendering; it only shows the cached PNG or the icon.
        /// </summary>
        public void OnPinned(IBulletinBoard board)
        {
            this._bulletinboard = board;
            if ( _cachefile != null)
            {
                if (!LoadCache())
                {
                    MyDebug.WriteLine("Failed to loading cachefile, turn to thumbnail mode");
                    SetThumbnailMode(false);
                }
            }
            else
            {
                Redraw();
            }
        }

        /// <summary>
        /// Ends any session and flushes the cache; the cache file stays in storage.
        /// </summary>
        public void OnUnpinned()
        {
            MyDebug.Enter();

            this.ServerDisconnect();
            this.CleanupCache();
        }

        /// <summary>
        /// Flushes before deleting, so a pending save cannot recreate the file after it is removed.
        /// Errors from the deletion are ignored.
        /// </summary>
        public void OnDestroy()
        {
            MyDebug.Enter();

            this.ServerDisconnect();
            this.CleanupCache();

            if (this._cachefile != null)
            {
                try
                {
                    this._storage.DeleteFile(this._cachefile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Before the first layout, ActualWidth and ActualHeight are 0, so the requested Width and
        /// Height are returned instead.
        /// </summary>
        public Size GetSize()
        {
            if (0 < this.ActualWidth && 0 < this.ActualHeight)
            {
                return new Size(this.ActualWidth, this.ActualHeight);
            }
            else
            {
                return new Size(Width, Height);
            }                    
        }

        public void SetSize(Size size, BulletinBoard.Gadget.ResizeEdge edge)
        {
            this.Width = size.Width;
            this.Height = size.Height;
        }


        public bool IsDraggable(System.Windows.Input.MouseButtonEventArgs e)
        {
            return true;
        }

        public bool CanDrag()
        {
            return true;
        }

        /// <summary>
        /// Writes a .url shortcut in the board's temp directory for this gadget and for each other
        /// selected WebThumbnailGadget; gadgets of other types are skipped. Two gadgets with the
        /// same title get numbered files, because the first link already exists when the second
        /// name is chosen. It always offers Copy, even with an empty DataObject when no link could
        /// be created.
        /// </summary>
        public void GetDragDropDataObject(List<IGadget> otherSelectedGadgets, ref object dataObject, ref int allowedEffects)
        {
            DataObject dataObject2 = null;
            dataObject2 = new DataObject();
            StringCollection col = new StringCollection();

            string tempdir = _bulletinboard.GetTempDirectory();

            string filepath;
            
            filepath = CreateLink(this._url, this._title, tempdir);
            if ( filepath != null)
            {
                col.Add(filepath);
            }

            foreach (IGadget gadget in otherSelectedGadgets)
            {
                WebThumbnailGadget w = gadget as WebThumbnailGadget;
                if (w != null)
                {                   
                    filepath = CreateLink(w._url, w._title, tempdir);
                    if (filepath != null)
                    {
                        col.Add(filepath);
                    }
                }
            }

            if (col.Count > 0)
            {
                dataObject2.SetFileDropList(col);
                dataObject = dataObject2;
                allowedEffects = (int)DragDropEffects.Copy;
            }
            else
            {
                dataObject = dataObject2;
                allowedEffects = (int)DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Builds a fresh ContextMenu_1 and moves its items out. Index 0 is taken each time because
        /// every removal shifts the rest down. Removing them clears their logical parent, so the
        /// board can place them in its own menu. The menu object is kept so SetThumbnailMenu can
        /// update those items later.
        /// </summary>
        public object[] GetCustomMenuItems()
        {
            _contextmenu = new ContextMenu_1(this);

            List<object> list = new List<object>();

            int n = _contextmenu.Items.Count;
            for (int i = 0; i < n; i++)
            {
                var item = _contextmenu.Items[0];
                _contextmenu.Items.Remove(item);
                list.Add(item);
            }

            return list.ToArray();
        }

        public bool HasCustomMenuItems()
        {
            return true;
        }

        public bool HasSettingsMenu()
        {
            return false;
        }

        public void OnGadgetContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e, System.Windows.Controls.ContextMenu contextMenu)
        {
            // Relies on GetCustomMenuItems having already set _contextmenu.
            this._contextmenu.SetThumbnailMenu(_isthumbnail);
        }

        public void OnSettingMenuClicked()
        {
            // do nothing
        }

        /// <returns>オリジナルのコンテキストメニューを表示しないならtrue、する場合はfalse。</returns>
        public bool SuppressDefaultContextMenu()
        {
            return false;
        }

        #region デバッグ
        public string GetDebugString()
        {
            return String.Format("WebThumbnail[{0}]", this._url);
        }
        #endregion


        #endregion



        #region IGadgetConvertToNote メンバ

        public string GetDescription()
        {
            return _url;
        }

        public bool CanConvertToNote()
        {
            return true;
        }

        /// <summary>
        /// SecurityElement.Escape makes the URL safe to place in XML, so "a&amp;b" becomes
        /// "a&amp;amp;b". The result is used both as the href and as the link text.
        /// </summary>
        public string ContentEnnote()
        {
            return String.Format("<en-note><a href=\"{0}\">{0}</a></en-note>", System.Security.SecurityElement.Escape(this._url));
        }

        public bool HasContent()
        {
            // HasContent and HasResource are exact opposites: with a cache file the note uses the
            // PNG as a resource, and without one it uses the link content.
            return (String.IsNullOrEmpty(this._cachefile));
        }

        public bool HasResource()
        {

            return !( String.IsNullOrEmpty(this._cachefile));
        }

        public string NoteSourceUrl()
        {
            return this._url;
        }

        public string NoteTitle()
        {
            return this._title;
        }

        /// <summary>
        /// Reads the whole cached PNG. This only has data to read when HasResource is true.
        /// </summary>
        public byte[] ResourceData()
        {
            using (Stream stream = _storage.OpenRead(this._cachefile))
            {
                return ReadFully(stream);
            }
        }

        /// <summary>
        /// Copies the stream in 32 KB chunks until Read returns 0. A 70,000-byte stream is read as
        /// 32768, 32768 and 4464 bytes, then 0. The caller keeps ownership of the input stream.
        /// </summary>
        public static byte[] ReadFully(Stream stream)
        {
            byte[] buffer = new byte[32768];
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }

        public string ResourceFileName()
        {
            return _cachefile;
        }

        public DateTime? NoteCreatedTime()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Lets the runtime find WebThumbnailShared.dll beside this gadget's module even when that
        /// directory is not on the application's probing path.
        /// </summary>
        private class ThumbnailExchanger
        {
            public ThumbnailExchanger()
            {
                MyDebug.Enter();
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AdditionalResolver);
            }

            private Assembly AdditionalResolver(object sender, ResolveEventArgs args)
            {
                MyDebug.Enter();

                // Takes the simple name from the assembly display name, for example
                // "WebThumbnailShared" from "WebThumbnailShared, Culture=neutral".
                string name = args.Name.Split(new char[] { ',' })[0];
                MyDebug.WriteLine("LoadFrom {0}", new object[] { name });

                if (name == "WebThumbnailShared")
                {
                    name += ".dll";
                    string modulepath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                    string dir = Path.GetDirectoryName(modulepath);
                    string fullpath = Path.Combine(dir, name);
                    MyDebug.WriteLine("LoadFrom {0}", new object[] { fullpath });
                    return Assembly.LoadFrom(fullpath);
                }

                // Returning null for any other name leaves the normal resolution result, or
                // failure, unchanged.
                return null;
            }
        }

    }
}
