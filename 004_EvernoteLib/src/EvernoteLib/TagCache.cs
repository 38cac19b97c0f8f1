/*
 * Wraps an Evernote Tag in the generic cache type and forwards the tag's GUID and name. The Tag
 * property maps onto ServiceInstance and is skipped by XML serialization.
 */
using Evernote.EDAM.Type;
using System.Xml.Serialization;

namespace EvernoteLib
{
    public class TagCache : CacheType<Tag>
    {
        [XmlIgnore]
        public Tag Tag { get { return this.ServiceInstance; } set { ServiceInstance = value; } }

        public override string ServiceGuid
        {
            get { return Tag.Guid; }
        }

        public override string ToString()
        {
            return "TagCache(CacheGuid [" + CacheGuid + "] " + EvernoteUtility.TagToString(Tag) + ")";
        }
        
        public override string Name
        {
            get
            {
                return Tag.Name;
            }
        }
    }
}
