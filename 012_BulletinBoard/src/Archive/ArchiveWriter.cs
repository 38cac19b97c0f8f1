#if USE_V2

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using MemoryStream = System.IO.MemoryStream;
using Package = System.IO.Packaging.Package;

namespace BulletinBoard.Archive
{
    class ArchiveWriter : ArchiverBase
    {
        #region Properties

        Board board;
        string archivePath;

        public bool IsSucceeded { get; private set; }

        #endregion Properties

        #region Methods

        public void Archive( Board board, String archivePath )
        {
            try
            {
                _progressWindow.ProgressBar.IsIndeterminate = true;
                ProgressByCopyStream = true;

                this.board = board;
                this.archivePath = archivePath;

                this.CreateThread( this.ArchiveInternal );

                _progressWindow.ShowDialog();

                MyDebug.WriteLine( "ProgressWindow Closed", new object[0] );
                this.WaitThreadEndEvent();
                MyDebug.WriteLine( "Thread end", new object[0] );
            }
            finally
            {
                if ( _progressWindow.IsCanceled )
                {
                    IsSucceeded = false;
                }

                if ( this.IsSucceeded )
                {
                    try
                    {
                        File.SetAttributes( archivePath, FileAttributes.Normal );
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine( ex );
                    }
                }

                _progressWindow.Close();
            }
        }
        void CompatibilityV1( XElement rootElm )
        {
            XElement boardSettingsElm = XmlHelper.SelectSingleNode( rootElm, "BoardSettings" );

            string inkData = XmlHelper.ReadElementText( rootElm, "InkData", null );
            if ( string.IsNullOrEmpty( inkData ) == false )
            {
                XmlHelper.WriteElement( boardSettingsElm, "InkData", inkData );
            }
        }

        private void ArchiveInternal()
        {
            try
            {
                XDocument doc = XmlHelper.LoadDocument( board.GetBoardXmlPath() );
                XElement rootElm = XmlHelper.SelectSingleNode( doc, "Board" );

                CompatibilityV1( rootElm );

                XElement gadgetsElm = XmlHelper.SelectSingleNode( rootElm, "Gadgets" );
                List<XElement> archiveGadgetElements;
                List<Gadget.IGadgetFactoryArchive> archiveGadgetFactories;
                List<Guid> archiveGadgetStorageGuids;

                List<List<string>> associatedFilesList = new List<List<string>>();


                GetArchiveGadgets( gadgetsElm, board, out archiveGadgetElements, out archiveGadgetFactories, false, out archiveGadgetStorageGuids, null );


                List<string> archiveFiles = new List<string>();
                long totalSize = 0;

                for ( int i = 0; i < archiveGadgetElements.Count; i++ )
                {
                    try
                    {
                        XElement gadgetelement = archiveGadgetElements[ i ];
                        Gadget.IGadgetFactoryArchive factory = archiveGadgetFactories[ i ];
                        var storage = board.GetStorage( archiveGadgetStorageGuids[ i ] );

                        string[] assFiles = factory.GetAssociatedFiles( gadgetelement, storage );

                        List<string> assFileList = null;

                        if ( assFiles != null )
                        {
                            assFileList = new List<string>();

                            foreach ( var it in assFiles )
                            {
                                assFileList.Add( storage.GetPath( it ) );
                            }
                        }
                        else
                        {
                            assFileList = new List<string>();
                        }

                        associatedFilesList.Add( assFileList );

                        foreach ( var path in assFileList )
                        {
                            try
                            {
                                if ( Utility.IsExecutable( path ) )
                                {
                                    MyDebug.WriteLine( "Skip executable [{0}]", path );
                                    continue;
                                }

                                if ( System.IO.Directory.Exists( path ) )
                                {
                                    MyDebug.WriteLine( "Skip directory [{0}]", path );
                                    continue;
                                }

                                if ( archiveFiles.Contains( path ) == false )
                                {
                                    var size = new FileInfo( path ).Length;
                                    totalSize += size;

                                    archiveFiles.Add( path );
                                    
                                    MyDebug.WriteLine( "Archive file [{0}] size [{1}]", path, size );
                                }
                                else
                                {
                                    MyDebug.WriteLine( "Duplicate file [{0}]", path );
                                }
                            }
                            catch (ThreadAbortException ex)
                            {
                                MyDebug.WriteLine( "Canceled {0}", ex );
                                return;
                            }
                            catch (Exception ex)
                            {
                                ErrorMessage.ShowErrorMessageFile( "WRITE_ARCHIVE_FILE_ERROR", path, ErrorCode.ArchiveFile, ex, path );
                            }
                        }
                    }
                    catch (ThreadAbortException ex)
                    {
                        MyDebug.WriteLine( "Canceled {0}", ex );
                        return;
                    }
                    catch (Exception ex)
                    {
                        throw new BulletinBoardException( ErrorCode.Archive, ex );
                    }
                }

                MyDebug.WriteLine( "Total size {0}", totalSize );

                SetMaximum( totalSize );


                List<string> createdFilePathList = new List<string>();
                Dictionary<string, string> archiveFileDic = new Dictionary<string, string>();

                string path2;

                using ( var original = new FileStream( archivePath, FileMode.Create ) )
                {
                    try
                    {
                        File.SetAttributes( archivePath, FileAttributes.Hidden );
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine( ex );
                    }

                    using ( var package = Package.Open( original, FileMode.Create ) )
                    {
                        XElement boardSettingElm = XmlHelper.SelectSingleNode( rootElm, "BoardSettings" );

                        for ( int i = 0; i < archiveFiles.Count; i++ )
                        {
                            var filePath = archiveFiles[ i ];
                            var filename = Path.GetFileName( filePath );

                            var archiveFileName = this.CreateUniqueArchiveFileName( createdFilePathList, filename );

                            MyDebug.WriteLine( "Associated file [{0}], archive file [{1}]", filePath, archiveFileName );

                            try
                            {
                                createdFilePathList.Add( archiveFileName );

                                this.SetStatus( filePath );

                                WriteFileToPackage( package, filePath, "/files/" + archiveFileName, "application/octet-stream" );

                                archiveFileDic.Add( filePath, archiveFileName );
                            }
                            catch (ThreadAbortException)
                            {
                                MyDebug.WriteLine( "Canceled" );
                                return; // Canceled.
                            }
                            catch (Exception ex)
                            {
                                ErrorMessage.ShowErrorMessageFile( "WRITE_ARCHIVE_FILE_ERROR", filePath, ErrorCode.ArchiveFile, ex, archiveFileName );
                            }
                        }

                        for ( int i = 0; i < archiveGadgetElements.Count; i++ )
                        {
                            try
                            {
                                var storage = board.GetStorage( archiveGadgetStorageGuids[ i ] );
                                var element = archiveGadgetElements[ i ];
                                var factory = archiveGadgetFactories[ i ];
                                var dic = new Dictionary<string, string>();

                                foreach ( var it in associatedFilesList[ i ] )
                                {
                                    if ( archiveFileDic.TryGetValue( it, out path2 ) )
                                    {
                                        dic.Add( it, path2 );
                                    }
                                }

                                if ( factory.ArchiveGadget( element, storage, dic ) == false )
                                {
                                    MyDebug.WriteLine( "Remove element {0}", element );
                                    element.Parent.Remove();
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                MyDebug.WriteLine( "Canceled" );
                                return; // Canceled.
                            }
                            catch (Exception ex)
                            {
                                throw new BulletinBoardException( ErrorCode.Archive, ex );
                            }
                        }

                        using ( var memStream = new MemoryStream() )
                        {
                            using ( var xw = XmlWriter.Create( memStream ) )
                            {
                                doc.Save( xw );
                            }
                            memStream.Seek( 0, SeekOrigin.Begin );

                            this.WriteStreamToPackage( package, memStream, "/board.xml", "application/octet-stream" );
                        }

                        SetStatus( "" );

                        MyDebug.WriteLine( "ClosePackage" );
                    }

                    MyDebug.WriteLine( "CloseStream" );
                }

                MyDebug.WriteLine( "Finished" );

                this.IsSucceeded = true;
            }
            catch (ThreadAbortException)
            {
                MyDebug.WriteLine( "Canceled" );

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine( "Exception {0}.\r\n IsCanceled [{1}]", ex, _progressWindow.IsCanceled );

                if ( _progressWindow.IsCanceled == false )
                {
                    ErrorMessage.ShowErrorMessage( "WRITE_ARCHIVE_ERROR", ErrorCode.ArchiveFile, ex, null );
                }
            }
            finally
            {
                MyDebug.WriteLine( "Finally" );

                this.SignalThreadEndEvent();
                Done();
            }
        }

        String CreateUniqueArchiveFileName( List<string> archiveFiles, string fileName )
        {
            if ( archiveFiles.IndexOf( fileName ) < 0 ) return fileName;

            string fileNameNoExt = Path.GetFileNameWithoutExtension( fileName );
            string ext = Path.GetExtension( fileName );   // includes '.'
            String name = null;

            for ( int i = 0; i < int.MaxValue; ++i )
            {
                name = fileNameNoExt + i.ToString() + ext;
                if ( archiveFiles.IndexOf( name ) < 0 ) return name;
            }

            return name;
        }

        private void WriteStreamToPackage( Package package, Stream input, String partUri, String contentType )
        {
            // 1 Create the new part
            PackagePart newPart = package.CreatePart( PackUriHelper.CreatePartUri( new Uri( partUri, UriKind.Relative ) ), "text/xml" );

            // 2 Copy the data to the new part
            CopyStream( input, newPart.GetStream() );

            // 3 Establish a relationship between the part 
            //  that is being serialized and the new part.
            package.CreateRelationship( newPart.Uri, TargetMode.Internal, PackageRelationshipType );
        }

        private void WriteFileToPackage( Package package, String filePath, String partUri, String contentType )
        {
            // 1 Create the new part
            PackagePart newPart = package.CreatePart( PackUriHelper.CreatePartUri( new Uri( PackageHelper.PathToUriPath( partUri ), UriKind.Relative ) ), contentType );

            // 2 Copy the data to the new part
            using ( Stream source = new System.IO.FileStream( filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read ) )
            {
                CopyStream( source, newPart.GetStream() );
            }

            // 3 Establish a relationship between the part 
            //  that is being serialized and the new part.
            package.CreateRelationship( newPart.Uri, TargetMode.Internal, PackageRelationshipType );
        }

        #endregion Methods
    }
}
#endif
