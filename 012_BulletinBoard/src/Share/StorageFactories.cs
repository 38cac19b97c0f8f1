/*
 * Registry that turns serialized board storage back into objects. The static constructor registers
 * the local, network-folder and box storage factories, each under its own storage class name, and
 * Deserialize picks the factory by that name.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using BulletinBoard.BoxNet;

namespace BulletinBoard.Share
{
    static class StorageFactories
    {
        static Dictionary<string, IBoardStorageFactory> _factories;

        static StorageFactories()
        {
            _factories = new Dictionary<string, IBoardStorageFactory>();
            AddFactory(new LocalStorageFactory());
            AddFactory(new NetworkFolderStorageFactory());
            AddFactory(new BoxNetStorageFactory());
        }

        public static IBoardStorage Deserialize(string storageClass, XElement xmlElement)
        {
            // An unregistered storageClass makes the dictionary indexer throw
            // KeyNotFoundException.
            return _factories[storageClass].Deserialize(xmlElement);
        }

        private static void AddFactory(IBoardStorageFactory factory)
        {
            // A second factory with the same class name makes Dictionary.Add throw
            // ArgumentException.
            _factories.Add(factory.GetStorageClassName(), factory);
        }
    }
}
