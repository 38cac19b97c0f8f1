using System;
using System.Windows.Threading;

namespace LanteRix.Others
{
    /// <summary>
    /// The board BoardWebUpdate works for (RenlaNia.GarlaLin_Gadget): it takes the update's error
    /// log and, on its own thread, rebuilds itself from an installed update.
    /// </summary>
    interface IWebUpdateTarget
    {
        Dispatcher Dispatcher { get; }
        void WriteErrorLog(string text, Exception ex);
        void WebUpdated();
    }
}
