/*
 * Whether the hosted document is shown for browsing or for editing.
 */
namespace ExtendedBrowser
{
    public enum DOCHOSTUITYPE
    {
        DOCHOSTUITYPE_BROWSE = 0,
        DOCHOSTUITYPE_AUTHOR = 1
    }
}
