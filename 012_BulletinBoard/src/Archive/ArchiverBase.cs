/*
 * Base for archive jobs that run on a background thread while a ProgressWindow shows their
 * progress. A subclass calls CreateThread with its work method and then InitializeProgressBar. The
 * window's Loaded event starts the thread, so the thread must exist before the window is shown.
 * The worker reports through SetMaximum, SetProgress, SetStatus and Done, each run synchronously
 * on the window's dispatcher, and it can signal an EventWaitHandle that another thread waits on.
 * Closing the window after a cancel aborts the worker. GetArchiveGadgets collects the settings
 * elements and archive factories of the archivable gadgets in a board's gadget XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using System.Windows;
using System.Windows.Threading;

namespace BulletinBoard.Archive
{
    public class ArchiverBase
    {
        /// <summary>
        /// Progress goes to the window about once per 1/100 of the maximum, so CopyStream does not
        /// invoke the dispatcher on every buffer.
        /// </summary>
        const double PROGRESS_RESOLUTION = 100;
        /// <summary>
        /// WaitThreadEndEvent gives up after this many milliseconds even if no signal arrives.
        /// </summary>
        const int WAIT_TIMEOUT = 10000; // msec
        /// <summary>
        /// Relationship type strings, public so code that creates or reads package relationships
        /// can match on them.
        /// </summary>
        public const string PackageRelationshipType = @"http://schemas.microsoft.com/opc/2006/sample/document";
        public const string ResourceRelationshipType = @"http://schemas.microsoft.com/opc/2006/sample/required-resource";

        protected ProgressWindow _progressWindow;
        /// <summary>
        /// _currentProgress is the total reported so far, _tempProgress holds bytes copied since
        /// the last report, and _maximumProgress is the value given to SetMaximum.
        /// </summary>
        protected double _currentProgress;
        protected double _maximumProgress;
        protected double _tempProgress;

        Thread _thread;
        EventWaitHandle _event;

        /// <summary>
        /// When true, CopyStream adds each byte it copies to the progress count.
        /// </summary>
        protected bool ProgressByCopyStream
        {
            get;
            set;
        }

        public void InitializeProgressBar(Window owner)
        {
            _progressWindow = new ProgressWindow();
            _progressWindow.Owner = owner;
            _progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _progressWindow.Title = owner.Title;
            // The worker thread starts from the window's Loaded event, so CreateThread must have
            // been called before the window is shown.
            _progressWindow.Loaded += (sender, e) => { Start(); };
            _progressWindow.Closed += new EventHandler(progressWindow_Closed);
        }

        void progressWindow_Closed(object sender, EventArgs e)
        {
            MyDebug.WriteLine("progressWindow_Closed: canceled {0} thread {1}",
                _progressWindow.IsCanceled, _thread.ThreadState);
            // Only a user cancel aborts the worker; a close without cancel leaves the thread
            // running.
            if (_progressWindow.IsCanceled)
            {
                _thread.Abort();
            }
        }

        public void Start()
        {
            _thread.Start();
        }

        protected void CreateThread(ThreadStart threadStart)
        {
            // Manual reset: once SignalThreadEndEvent sets it, every later wait returns at once
            // until CreateThread makes a new handle.
            _event = new EventWaitHandle(false, EventResetMode.ManualReset);
            _thread = new Thread(threadStart);
        }

        protected void WaitThreadEndEvent()
        {
            // The result of WaitOne is ignored, so the caller goes on after the timeout whether or
            // not the worker signalled.
            _event.WaitOne(WAIT_TIMEOUT);
        }
        protected void SignalThreadEndEvent()
        {
            _event.Set();
        }

        protected void CopyStream(Stream source, Stream target)
        {
            byte[] buffer = new byte[4096];
            int n = 0;
            // Read's count n is written, not the buffer size, because the last read usually
            // returns fewer than 4096 bytes; 0 means end of stream.
            while ((n = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, n);
                if (ProgressByCopyStream)
                {
                    _tempProgress += n;
                    // Example: a maximum of 1,000,000 gives a threshold of 10,000. After three
                    // 4096-byte reads _tempProgress is 12,288, which is added to the total and
                    // reported, then reset.
                    if (_maximumProgress / PROGRESS_RESOLUTION < _tempProgress)
                    {
                        _currentProgress += _tempProgress;
                        _tempProgress = 0;
                        this.SetProgress(_currentProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Walks each Gadget child and keeps only those whose ClassName names a board factory
        /// implementing IGadgetFactoryArchive. The three output lists are filled together, so index
        /// i in each refers to the same gadget.
        /// </summary>
        protected void GetArchiveGadgets(
            XElement gadgetsElm,
            Board board,
            out List<XElement> archiveElements,
            out List<IGadgetFactoryArchive> archiveFactories,
            bool changeGuid,
            out List<Guid> guids,
            Dictionary<Guid, Guid> guidChangeDic)
        {
            archiveElements = new List<XElement>();
            archiveFactories = new List<IGadgetFactoryArchive>();
            guids = new List<Guid>();
            foreach (var gadgetElm in XmlHelper.SelectNodes(gadgetsElm, "Gadget"))
            {
                string className = null;
                try
                {
                    Guid gadgetGuid = Guid.Empty;
                    // With changeGuid the GadgetGuid element is rewritten in place. It gets the
                    // mapped GUID when the old one is a key in guidChangeDic, otherwise a new
                    // GUID. For example, old A mapped to B writes B, and an unmapped GUID gets
                    // Guid.NewGuid.
                    if (changeGuid)
                    {
                        //テンプレートのガジェットはGUIDを変更
                        if (null != guidChangeDic)
                        {
                            Guid originalGuid = new Guid(XmlHelper.ReadElementText(gadgetElm, "GadgetGuid", Guid.Empty.ToString()));
                            Guid newGuid;
                            if (guidChangeDic.TryGetValue(originalGuid, out newGuid))
                            {
                                gadgetGuid = newGuid;
                            }
                        }
						
						if (gadgetGuid == Guid.Empty)
						{
							gadgetGuid = Guid.NewGuid();
						}
                        XmlHelper.WriteElement(gadgetElm, "GadgetGuid", gadgetGuid.ToString());
                    }
                    else
                    {
                        gadgetGuid = new Guid(XmlHelper.ReadElementText(gadgetElm, "GadgetGuid", Guid.Empty.ToString()));
                    }
                    // Gadgets with a missing or empty ClassName, or a class with no factory, are
                    // skipped without error.
                    className = XmlHelper.ReadElementText(gadgetElm, "ClassName", null);

                    if (!string.IsNullOrEmpty(className))
                    {
                        IGadgetFactory factory = null;
                        if (board.GadgetFacories.TryGetValue(className, out factory))
                        {
                            // Gadgetは存在しない場合がある
                            IGadgetFactoryArchive archiveFactory = factory as IGadgetFactoryArchive;
                            if (null != archiveFactory)
                            {
                                var gadgetSettingElm = XmlHelper.SelectSingleNode(gadgetElm, "GadgetSettings");
                                archiveElements.Add(gadgetSettingElm);
                                archiveFactories.Add(archiveFactory);
                                if (null != guids)
                                {
                                    guids.Add(gadgetGuid);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failure on one gadget shows an error naming its class, and the loop goes
                    // on with the next gadget.
                    ErrorMessage.ShowErrorMessage(
                        "READ_SETTING_ERROR",
                        ErrorCode.DeserializeBoard,
                        exc,
                        "Gadget name:" + className);
                }
            }
        }

        protected void SetMaximum(double maximum)
        {
            _maximumProgress = maximum;
            _tempProgress = 0;
            // Dispatcher.Invoke runs on the window's UI thread and blocks the worker until the
            // call returns.
            _progressWindow.Dispatcher.Invoke(new Action<double>(_progressWindow.SetMaximum), maximum);
        }

        protected void SetProgress(double progress)
        {
            _currentProgress = progress;
            _progressWindow.Dispatcher.Invoke(new Action<double>(_progressWindow.SetProgress), progress);
        }

        protected void SetStatus(string status)
        {
            _progressWindow.Dispatcher.Invoke(new Action<string>(_progressWindow.SetStatus), status);
        }

        protected void Done()
        {
            MyDebug.WriteLine("Done: canceled [{0}]", _progressWindow.IsCanceled);
            // After a cancel the window is not told it is done; otherwise Done runs at Send
            // priority, ahead of other queued dispatcher work.
            if (!_progressWindow.IsCanceled)
            {
                _progressWindow.Dispatcher.Invoke(
                    new ProgressWindowHandler(_progressWindow.Done),
                    DispatcherPriority.Send, 0);
            }
        }
    }
}
