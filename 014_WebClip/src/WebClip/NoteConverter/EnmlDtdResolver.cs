using System;
using System.Xml;

namespace WebClip.NoteConverter
{
    /// <summary>
    /// Serves the ENML DTD that WebClip carries (enml2.dtd, an embedded resource) for the document
    /// type the converter writes, wherever its system id points; other entities resolve as usual.
    /// </summary>
    class EnmlDtdResolver : XmlUrlResolver
    {
        const string DTD_NAME = "enml2.dtd";

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri.AbsolutePath.EndsWith("/" + DTD_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return typeof(EnmlDtdResolver).Assembly.GetManifestResourceStream(typeof(EnmlDtdResolver), DTD_NAME);
            }
            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }
    }
}
