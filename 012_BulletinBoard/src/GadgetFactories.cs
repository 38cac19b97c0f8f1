/*
 * Discovers and registers gadget factories, then keeps them in lookup tables for the rest of the
 * program. Built-in factories are added first. Each subfolder of the executable's Gadgets folder
 * that holds a GadgetSettings.xml then supplies factories, which are loaded from assemblies by
 * reflection. Every factory goes through AddGadgetFactory, which files it by class name and,
 * depending on its flags, into the user list, the internal list or LabelGadgetFactory. Once all
 * folders are read, the user list is sorted by the class-name order in
 * Gadgets/GadgetFactories.xml. InitializeGadgetFactories must run before the getters return
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    class GadgetFactories
    {
        // ガジェットを保持するディレクトリ
        const string GADGETS_DIR = "Gadgets";
        /// <summary>
        /// A factory whose Target element equals this value becomes UrlGadgetfactory; any other
        /// Target, including the empty default, assigns no role.
        /// </summary>
        const string TARGET_URL = "URL";
        /// <summary>
        /// Every registered factory, keyed by its gadget class name. Dictionary.Add throws on a
        /// repeated name, so each name is registered only once.
        /// </summary>
        private Dictionary<string, IGadgetFactory> _gadgetFactories = new Dictionary<string, IGadgetFactory>();
        /// <summary>
        /// Factories flagged UserGadget; sorted by the GadgetsOrder list at the end of
        /// InitializeGadgetFactories.
        /// </summary>
        private List<IGadgetFactory> _userGadgetFactories = new List<IGadgetFactory>();
        private List<IGadgetFactory> _internalGadgetFactories = new List<IGadgetFactory>();
        /// <summary>
        /// Wrapper factories keyed by the class name of the factory they wrap, not by their own
        /// name.
        /// </summary>
        private Dictionary<string, IGadgetFactory> _evernoteGadgetFactories = new Dictionary<string, IGadgetFactory>();
        private IGadgetFactory _urlGadgetFactory;
        /// <summary>
        /// Set to whichever registered factory reports LABEL_CLASS_NAME; stays null if none does.
        /// </summary>
        public IGadgetFactory LabelGadgetFactory { get; private set; }
        public const string LABEL_CLASS_NAME = "BulletinBoard.Gadget.LabelGadget";

        public void InitializeGadgetFactories()
        {
            // ファイルガジェットのファクトリを登録
            {
                // The built-in factories are registered outside any try block, so a failure here
                // leaves InitializeGadgetFactories by exception. They go into neither the user
                // list nor the internal list.
                AddGadgetFactory(new FileGadgetFactory(), false, false);
            }

            // エヴァーノート共有用
            {
                // エヴァーノート共有ノートのファクトリを登録
                AddGadgetFactory(new EvernoteBoard.EvernoteBoardGadgetFactory(), false, false);
                AddGadgetFactory(new EvernoteBoard.NoteGadgetFactory(), false, false);
            }

            // ガジェットのファクトリを登録
            {
                string factoryDir = Path.Combine(Utility.GetExecutableDirectory(), GADGETS_DIR);

                MyDebug.WriteLine("InitializeGadgetFactories: gadgets dir [{0}]", factoryDir);

                // ガジェットの機能の表示順序
                List<string> gadgetsOrder = new List<string>();
                {
                    // A missing or malformed GadgetFactories.xml is only logged. gadgetsOrder then
                    // keeps whatever was read before the failure, possibly nothing, and unlisted
                    // factories sort last.
                    try
                    {
                        string gadgetsOrderFile = Path.Combine(factoryDir, "GadgetFactories.xml");
                        var factoryDoc = XmlHelper.LoadDocument(gadgetsOrderFile);
                        // The expected root element name reuses GADGETS_DIR, so changing that
                        // constant also changes the XML root this lookup needs.
                        var factoriesElem = XmlHelper.SelectSingleNode(factoryDoc, GADGETS_DIR);
                        var orderElem = XmlHelper.SelectSingleNode(factoriesElem, "GadgetsOrder");
                        foreach (var classElem in XmlHelper.SelectNodes(orderElem, "ClassName"))
                        {
                            gadgetsOrder.Add(classElem.Value);
                        }
                    }
                    catch (Exception x)
                    {
                        MyDebug.WriteLine(x);
                    }
                }
                {
                    // This call is outside the per-folder try, so a missing Gadgets folder throws
                    // out of this method before any plugin factory loads.
                    string[] dirs = Directory.GetDirectories(factoryDir);
                    foreach (string dir in dirs)
                    {
                        string settingsFile = "";
                        // Each subfolder has its own try, so one bad settings file reports
                        // LoadFactoryDirectory and the loop goes on to the next folder. Folders
                        // without GadgetSettings.xml are skipped silently.
                        try
                        {
                            settingsFile = Path.Combine(dir, "GadgetSettings.xml");
                            if (!File.Exists(settingsFile))
                            {
                                continue;
                            }

                            var doc = XmlHelper.LoadDocument(settingsFile);
                            var e = XmlHelper.SelectSingleNode(doc, "GadgetSettings");
                            foreach (var fe in XmlHelper.SelectNodes(e, "Factory"))
                            {
                                // Each Factory entry also has its own try, so a failing entry
                                // reports LoadFactory while the other entries in the same file
                                // still load.
                                try
                                {
                                    var moduleName = XmlHelper.ReadElementText(fe, "ModuleName", null);
                                    var className = XmlHelper.ReadElementText(fe, "ClassName", null);
                                    // Both flags default to true when absent, so an entry with
                                    // neither element lands in both the user list and the internal
                                    // list.
                                    bool userGadget = XmlHelper.ReadElementBool(fe, "UserGadget", true);
                                    bool internalGadget = XmlHelper.ReadElementBool(fe, "InternalGadget", true);
                                    var target = XmlHelper.ReadElementText(fe, "Target", "");
                                    MyDebug.WriteLine(" Gadget dir [{0}] type [{1}] module [{2}]", dir, className, moduleName);

                                    // Entries lacking ModuleName or ClassName are skipped without
                                    // any error message.
                                    if (moduleName != null && className != null)
                                    {
                                        var libFile = Path.Combine(dir, moduleName);
                                        var asm = System.Reflection.Assembly.LoadFrom(libFile);
                                        // GetType returns null for an unknown class name, which
                                        // makes CreateInstance throw and ends in the LoadFactory
                                        // error. A type that is not an IGadgetFactory instead
                                        // yields null from the as cast and is skipped silently.
                                        var factoryType = asm.GetType(className);
                                        var factoryObj = Activator.CreateInstance(factoryType) as IGadgetFactory;
                                        if (factoryObj != null)
                                        {
                                            // Registration comes before the URL and wrapper steps,
                                            // so a duplicate class name throws here and neither of
                                            // those steps runs.
                                            AddGadgetFactory(factoryObj, userGadget, internalGadget);

                                            switch (target)
                                            {
                                                case TARGET_URL:
                                                    // If several entries target URL, the last one loaded
                                                    // wins.
                                                    _urlGadgetFactory = factoryObj;
                                                    break;
                                            }

                                            // エヴァーノート共有のため、ノートとToDoはラッパーも登録
                                            if (className == "StickyNote.StickyNoteGadgetFactory")
                                            {
                                                // The wrapper is filed in _gadgetFactories under its
                                                // own class name, and in _evernoteGadgetFactories
                                                // under the wrapped factory's name.
                                                AddEvernoteGadgetFactoryWrapper(new EvernoteBoard.TextNoteGadgetFactoryWrapper(factoryObj), factoryObj);
                                            }
                                            else if (className == "ToDoList.ToDoListGadgetFactory")
                                            {
                                                AddEvernoteGadgetFactoryWrapper(new EvernoteBoard.ToDoGadgetFactoryWrapper(factoryObj), factoryObj);
                                            }
                                        }
                                    }
                                }
                                catch (Exception x)
                                {
                                    MyDebug.WriteLine(x);
                                    ErrorMessage.ShowErrorMessage(null, ErrorCode.LoadFactory, x, null);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            MyDebug.WriteLine(x);
                            ErrorMessage.ShowErrorMessage(null, ErrorCode.LoadFactoryDirectory, x, "GadgetSettings: " + settingsFile);
                        }

                    }

                    // ガジェットの機能の表示順序
                    _userGadgetFactories.Sort((x, y) =>
                        {
                            var xClass = x.GetGadgetClassName();
                            var yClass = y.GetGadgetClassName();
                            int xIndex = gadgetsOrder.FindIndex(z => z == xClass);
                            int yIndex = gadgetsOrder.FindIndex(z => z == yClass);
                            if (xIndex < 0) xIndex = int.MaxValue;
                            if (yIndex < 0) yIndex = int.MaxValue;
                            if (xIndex < yIndex) return -1;
                            if (yIndex < xIndex) return 1;
                            return 0;
                        });
                }
            }
        }

        private void AddGadgetFactory(IGadgetFactory factory, bool userGadget, bool internalGadget)
        {
            // Dictionary.Add runs first, so a duplicate name throws before the factory reaches
            // either list or LabelGadgetFactory.
            _gadgetFactories.Add(factory.GetGadgetClassName(), factory);
            if (userGadget)
            {
                _userGadgetFactories.Add(factory);
            }
            if (internalGadget)
            {
                _internalGadgetFactories.Add(factory);
            }

            if (factory.GetGadgetClassName() == LABEL_CLASS_NAME)
            {
                LabelGadgetFactory = factory;
            }
        }
        private void AddEvernoteGadgetFactoryWrapper(IGadgetFactory factory, IGadgetFactory original)
        {
            AddGadgetFactory(factory, false, false);
            _evernoteGadgetFactories.Add(original.GetGadgetClassName(), factory);
        }

        /// <summary>
        /// The key is the wrapped factory's class name; returns false when no wrapper was
        /// registered for it.
        /// </summary>
        public bool TryGetEvernoteGadgetFactoryWrapper(string originalClassName, out IGadgetFactory factory)
        {
            return _evernoteGadgetFactories.TryGetValue(originalClassName, out factory);
        }

        /// <summary>
        /// Null until a settings entry with Target URL loads successfully.
        /// </summary>
        public IGadgetFactory UrlGadgetfactory
        {
            get { return _urlGadgetFactory; }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers affect this
        /// instance. The two list getters below behave the same way.
        /// </summary>
        public Dictionary<string, IGadgetFactory> GetGadgetFactories()
        {
            return _gadgetFactories;
        }
        public List<IGadgetFactory> GetUserGadgetFactories()
        {
            return _userGadgetFactories;
        }
        public List<IGadgetFactory> GetInternalGadgetFactories()
        {
            return _internalGadgetFactories;
        }
        public List<IGadgetFactory> GetEvernoteGadgetFactories()
        {
            // ToList builds a new list on each call, so unlike the other getters the result is a
            // snapshot.
            return _evernoteGadgetFactories.Values.ToList();
        }
    }
}
