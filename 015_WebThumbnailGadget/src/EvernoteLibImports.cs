extern alias EvernoteLib;

// 004 (EvernoteLib) is referenced for its XmlHelper only; its alias keeps its own MyDebug apart
// from the helper library's, which this plug-in uses.
global using XmlHelper = EvernoteLib::XmlHelper;
global using static EvernoteLib::XmlHelper;
