/*
 * Double-click actions that a document host can ask the MSHTML engine to take.
 */
namespace ExtendedBrowser
{
    public enum DOCHOSTUIDBLCLK
    {
        DOCHOSTUIDBLCLK_DEFAULT = 0,
        DOCHOSTUIDBLCLK_SHOWPROPERTIES = 1,
        DOCHOSTUIDBLCLK_SHOWCODE = 2
    }
}
