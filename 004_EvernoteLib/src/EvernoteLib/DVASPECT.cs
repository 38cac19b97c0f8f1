/*
 * Flag values that choose which view of an object to draw: content, thumbnail, icon or print
 * version.
 */
namespace EvernoteLib
{
    public enum DVASPECT
    {
        DVASPECT_CONTENT = 1,
        DVASPECT_THUMBNAIL = 2,
        DVASPECT_ICON = 4,
        DVASPECT_DOCPRINT = 8

    }
}
