/*
 * Factory hooks for archiving: list the files a saved gadget element refers to, then archive or
 * restore it with a file dictionary, returning success.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetFactoryArchive
    {
        String[] GetAssociatedFiles(System.Xml.XmlElement xmlElement, string xmlFilePath);

        bool ArchiveGadget(System.Xml.XmlElement xmlElement, string xmlFilePath, Dictionary<string, string> archivedFiles);
        bool RestoreGadget(System.Xml.XmlElement xmlElement, string xmlFilePath, Dictionary<string, string> restoredFiles);
    }
}
