using System.Runtime.InteropServices;


namespace IxteTo
{
    /// <summary>
    /// The COM interface that the IxteTo class exposes to the browser.
    /// </summary>
    [GuidAttribute("B4EFCDAC-FF4B-4117-969E-BBEE643D8B30")]
    public interface IIxteTo
    {
        /// <summary>
        /// Document must be a DOM document and Element a DOM element; both are passed as IDispatch.
        /// </summary>
        bool ClipPage([In][MarshalAs(UnmanagedType.IDispatch)] object Document, string FolderPath);
        bool ClipImage([In][MarshalAs(UnmanagedType.IDispatch)] object Element, string FolderPath);
    }
}
