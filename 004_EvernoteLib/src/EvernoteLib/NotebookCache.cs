/*
 * Wraps an Evernote Notebook in the generic cache type and forwards its GUID and name from the
 * wrapped instance. The Notebook property maps onto ServiceInstance and is left out of XML
 * serialization, while OriginalName is kept.
 */
using Evernote.EDAM.Type;
using System.Xml.Serialization;

namespace EvernoteLib
{
    public class NotebookCache : CacheType<Notebook>
    {
        [XmlIgnore]
        public Notebook Notebook { get { return this.ServiceInstance; } set { this.ServiceInstance = value; } }

        public override string ServiceGuid
        {
            get { return Notebook.Guid; }
        }

        public string OriginalName { get; set; }

        public override string ToString()
        {
            return "NotebookCache(CacheGuid [" + CacheGuid + "] " + EvernoteUtility.NotebookToString(Notebook) + ")";
        }

        public override string Name
        {
            get
            {
                return Notebook.Name;
            }
        }
    }
}
