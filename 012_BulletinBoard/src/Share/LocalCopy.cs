/*
 * Keeps records of files from gadget storage that were copied to local disk so they can be edited
 * there. Each record holds a gadget Guid, a file name, the local path and the local file's last
 * write time. CreateLocalCopy makes a copy and a record. CopyModifiedLocalCopy later copies edited
 * files back over the stored originals. Serialize and Deserialize persist the records as XML. A
 * record is found by the pair of gadget Guid and file name, and the first match in the list wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    class LocalCopy
    {
        /// <summary>
        /// Used both as the XML element name of one record and as the subdirectory of local storage
        /// that holds the copies.
        /// </summary>
        const string LOCAL_COPY_DIR = "LocalCopy";
        // The board is reached only for its gadget storages, so that LocalCopy loads without WPF
        // (Mono tests).
        Func<Guid, GadgetStorage> _getStorage;
        List<FileLocalCopy> _fileLocalCopies = new List<FileLocalCopy>();

        public LocalCopy( Board board ) {
            _getStorage = board.GetStorage;
        }

        /// <summary>
        /// Replaces all records with those in the given element. A record is dropped, and only
        /// logged, when its Guid text is empty, when its file name or path is empty, or when its
        /// time is missing or 0. A non-empty but malformed Guid or time text throws from the loop
        /// and keeps only the records read before it.
        /// </summary>
        public void Deserialize( XElement rocalCopiesRootElm ) {
            _fileLocalCopies.Clear();
            foreach( XElement localCopyElm in XmlHelper.SelectNodes( rocalCopiesRootElm, LOCAL_COPY_DIR ) ) {
                var fileLocalCopy = new FileLocalCopy();
                var guidString = XmlHelper.ReadElementText( localCopyElm, "GadgetGuid", null );
                if( !String.IsNullOrEmpty( guidString ) ) {
                    fileLocalCopy.GadgetGuid = new Guid( guidString );
                    fileLocalCopy.FileName = XmlHelper.ReadElementText( localCopyElm, "FileName", null );
                    fileLocalCopy.LocalPath = XmlHelper.ReadElementText( localCopyElm, "LocalPath", null );
                    fileLocalCopy.LastWrittenTime = Int64.Parse( XmlHelper.ReadElementText( localCopyElm, "LastWrittenTime", "0" ) );
                    if( !String.IsNullOrEmpty( fileLocalCopy.FileName )
                        && !String.IsNullOrEmpty( fileLocalCopy.LocalPath )
                        && 0 != fileLocalCopy.LastWrittenTime ) {
                        MyDebug.WriteLine( "FileLocalCopy [{0}]", fileLocalCopy );
                        _fileLocalCopies.Add( fileLocalCopy );
                    }
                    else {
                        MyDebug.WriteLine( "FileLocalCopy invalid [{0}]", fileLocalCopy );
                    }
                }
                else {
                    MyDebug.WriteLine( "Invalid guid [{0}]", guidString );
                }
            }
        }

        /// <summary>
        /// Produces the element that Deserialize reads back. The time is written as its decimal
        /// number, which Int64.Parse accepts again.
        /// </summary>
        public XElement Serialize() {
            var localCopyPathListElm = new XElement( "LocalCopies" );
            foreach( var fileLocalCopy in _fileLocalCopies ) {
                var localCopyElm = new XElement( LOCAL_COPY_DIR,
                    new XElement( "GadgetGuid", fileLocalCopy.GadgetGuid.ToString() ),
                    new XElement( "FileName", fileLocalCopy.FileName ),
                    new XElement( "LocalPath", fileLocalCopy.LocalPath ),
                    new XElement( "LastWrittenTime", fileLocalCopy.LastWrittenTime )
                );
                localCopyPathListElm.Add( localCopyElm );
            }
            return localCopyPathListElm;
        }

        public string GetLocalCopyPath( Guid gadgetGuid, string fileName ) {
            var fileLocalCopy = FindFileLocalCopy( gadgetGuid, fileName );
            if( fileLocalCopy != null ) {
                return fileLocalCopy.LocalPath;
            }
            return null;
        }

        /// <summary>
        /// Returns the recorded path when a copy already exists. Otherwise it copies the stored
        /// file to a new path under the LocalCopy subdirectory and records it. The recorded time is
        /// the new copy's own write time, so CopyModifiedLocalCopy sees no change until the copy is
        /// edited.
        /// </summary>
        public string CreateLocalCopy( Guid gadgetGuid, string fileName, LocalStorage storage ) {
            var path = GetLocalCopyPath( gadgetGuid, fileName );
            if( !String.IsNullOrEmpty( path ) ) {
                MyDebug.WriteLine( "CreateLocalCopy: Local copy exists [{0}]", path );
                return path;
            }

            var localCopyStorage = (LocalStorage)storage.GetSubDirectory( LOCAL_COPY_DIR );
            path = Utility.CreateUniqueFilePath( localCopyStorage.RootDir, fileName );
            var gadgetStorage = _getStorage( gadgetGuid );
            var storePath = gadgetStorage.GetPath( fileName );
            File.Copy( storePath, path );
            MyDebug.WriteLine( "CreateLocalCopy: copy [{0}] from [{1}]", path, fileName );
            SetLocalCopyPath( gadgetGuid, fileName, path );
            return path;
        }

        /// <summary>
        /// Appends a record without checking for an existing one, and reads the write time of the
        /// given path when it is called.
        /// </summary>
        public void SetLocalCopyPath( Guid gadgetGuid, string fileName, string localCopyPath ) {
            var fileLocalCopy = new FileLocalCopy();
            fileLocalCopy.GadgetGuid = gadgetGuid;
            fileLocalCopy.FileName = fileName;
            fileLocalCopy.LocalPath = localCopyPath;
            fileLocalCopy.LastWrittenTime = Utility.GetLastWriteTime( fileLocalCopy.LocalPath );
            _fileLocalCopies.Add( fileLocalCopy );
        }

        public void UploadLocalCopy( Guid gadgetGuid, string fileName ) {
            var path = GetLocalCopyPath( gadgetGuid, fileName );
        }

        FileLocalCopy FindFileLocalCopy( Guid gadgetGuid, string fileName ) {
            foreach( var fileLocalCopy in _fileLocalCopies ) {
                if ( fileLocalCopy.GadgetGuid == gadgetGuid && fileLocalCopy.FileName == fileName ) {
                    return fileLocalCopy;
                }
            }
            return null;
        }

        /// <summary>
        /// A record counts as modified whenever the current write time differs from the stored one,
        /// newer or older. Its file overwrites the stored original and the stored time is
        /// refreshed. An exception for one record is logged and skipped, so the others still run,
        /// and that record keeps its old time and is tried again on the next call. Returns only the
        /// records that were copied back.
        /// </summary>
        public List<FileLocalCopy> CopyModifiedLocalCopy() {
            var updateFiles = new List<FileLocalCopy>();
            foreach( var fileLocalCopy in _fileLocalCopies ) {
                try {
                    var lastWrite = Utility.GetLastWriteTime( fileLocalCopy.LocalPath );
                    if( lastWrite != fileLocalCopy.LastWrittenTime ) {
                        var gadgetStorage = _getStorage( fileLocalCopy.GadgetGuid );
                        var storePath = gadgetStorage.GetPath( fileLocalCopy.FileName );
                        MyDebug.WriteLine( "Overwrite [{0}] ({1}) with [{2}] ({3})", storePath,
                            Utility.FileTimeToString(fileLocalCopy.LastWrittenTime),
                            fileLocalCopy.LocalPath,
                            Utility.FileTimeToString(lastWrite)
                            );
                        File.Copy( fileLocalCopy.LocalPath, storePath, true );
                        fileLocalCopy.LastWrittenTime = Utility.GetLastWriteTime( fileLocalCopy.LocalPath );
                        updateFiles.Add( fileLocalCopy );
                    }
                }
                catch( Exception e ) {
                    MyDebug.WriteLine( e );
                }
            }
            return updateFiles;
        }

        public bool HasLocalCopy( Guid gadgetGuid, string fileName ) {
            foreach( var fileLocalCopy in _fileLocalCopies ) {
                if( fileLocalCopy.GadgetGuid == gadgetGuid && fileLocalCopy.FileName == fileName ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves every record of a gadget to its new Guid, so that lookups by the new Guid find the
        /// existing copies.
        /// </summary>
        public void ChangeLocalCopyGuid( Guid oldGuid, Guid newGuid ) {
            foreach( var fileLocalCopy in _fileLocalCopies ) {
                if( fileLocalCopy.GadgetGuid == oldGuid ) {
                    fileLocalCopy.GadgetGuid = newGuid;
                }
            }
        }

    }
}
