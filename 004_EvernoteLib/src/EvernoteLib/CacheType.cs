/*
 * Base for cache entries that wrap a service object of type T: Initialize stores the object and
 * gives the entry a fresh local GUID, while each subclass supplies the service-side GUID. Identity
 * checks and SerializeGuid prefer that service GUID and fall back to the local one, and an empty
 * service GUID marks the entry as Added.
 */
using System;
using System.Xml.Serialization;

namespace EvernoteLib {
    public abstract class CacheType<T> {
        public string CacheGuid { get; set; }

        [XmlIgnore]
        public abstract string Name { get; }
        [XmlIgnore]
        public abstract string ServiceGuid { get; }

        public T ServiceInstance { get; set; }

        public bool Added { get { return String.IsNullOrEmpty(ServiceGuid); } }
        public bool Modified { get; set; }

        public virtual void Initialize(T content) {
            this.CacheGuid = Guid.NewGuid().ToString();
            this.ServiceInstance = content;
        }

        public virtual void UpdateServiceToCache(EvernoteCache cache) { }
        public virtual void UpdateCacheToService(EvernoteCache cache) { }

        [XmlIgnore]
        public string SerializeGuid {
            get {
                if (!String.IsNullOrEmpty(this.ServiceGuid))
                    return this.ServiceGuid;
                else
                    return this.CacheGuid;
            }
        }

        [XmlIgnore]
        internal EvernoteCache EvernoteCache { get; set; }

        public bool IsGuidEqual(string guid) {
            if (!String.IsNullOrEmpty(this.ServiceGuid) && this.ServiceGuid == guid) {
                return true;
            }

            // Reached when the service GUID is empty or different, so an entry is still found by
            // its local GUID.
            if (this.CacheGuid == guid) {
                return true;
            }

            return false;
        }
    }
}
