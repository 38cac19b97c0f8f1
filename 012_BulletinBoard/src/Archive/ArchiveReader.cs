#if USE_V2

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Xml;
using System.Xml.Linq;
namespace BulletinBoard.Archive
{
    class ArchiveReader : ArchiverBase
    {
        #region Properties

        BulletinBoardMain main;
        Board board;
        string archivePath;
        string restoreFolder;
        private Dictionary<Guid,Guid> _guidChangeDic = new Dictionary<Guid,Guid>();
        private string RestoreUriText(string uri)
        {
            return PackageHelper.UrlPathToPath( uri );
        }

        public bool IsSucceeded { get; private set; }

        #endregion Properties

        #region Methods

        public void Restore( BulletinBoardMain main, Board board, String archivePath, String restoreFolder )
        {
            try
            {
                _progressWindow.ProgressBar.IsIndeterminate = true;

                this.main = main;
                this.board = board;
                this.archivePath = archivePath;
                this.restoreFolder = restoreFolder;

                this.CreateThread( this.RestoreInternal );

                _progressWindow.ShowDialog();

                MyDebug.WriteLine( "ProgressWindow Closed", new object[0] );
                this.WaitThreadEndEvent();
                MyDebug.WriteLine( "Thread end", new object[0] );
            }
            finally
            {
                if ( _progressWindow.IsCanceled )
                {
                    this.IsSucceeded = false;
                }
                _progressWindow.Close();
            }
        }

        private delegate void DeserializeHandler( XDocument doc, Dictionary<string, string> restoredFiles, StrokeCollection strokes );

        void Deserialize( XDocument doc, Dictionary<string, string> restoredFiles, StrokeCollection strokes )
        {
            this.RestoreGadgetSettings( this.board, doc, restoredFiles );

            var result = this.board.Deserialize( doc );

            BoardDeserialize.DefaultDeserializeResultHandler( this.board, result );

            if ( result != null && result.ErrorType == DeserializeErrorType.InvalidVersion )
            {
                MyDebug.WriteLine( "ArchiveReader.Deserialize InvalidVersion" );

                IsSucceeded = false;
                return;
            }

            if ( strokes != null )
            {
                board.SetInkStrokes( strokes );
            }

            IsSucceeded = true;
        }

        public void RestoreInternal()
        {
            try
            {
                System.IO.Directory.CreateDirectory( this.restoreFolder );
                using ( var package = Package.Open( this.archivePath, FileMode.Open, FileAccess.Read ) )
                {
                    XDocument doc = null;
                    StrokeCollection inkStrokes = null;
                    var restoredFiles = new Dictionary<string, string>();  // <path in Package, path in restore folder>

                    this.SetMaximum( package.GetParts().Count() );

                    foreach ( PackagePart part in package.GetParts() )
                    {
                        var url = RestoreUriText( part.Uri.OriginalString );

                        MyDebug.WriteLine( part.Uri );

                        if ( url == "/board.xml" )
                        {
                            using ( var s = part.GetStream() )
                            using ( var reader = XmlReader.Create( s ) )
                            {
                                doc = XDocument.Load( reader );
                            }
                        }
                        else if ( url.IndexOf( "/files/" ) == 0 )
                        {
                            string targetPath = "";
                            try
                            {
                                var restoredFileRelativePath = url.Substring( "/files/".Length );
                                this.SetStatus( restoredFileRelativePath );

                                targetPath = Utility.CreateUniqueFilePath( restoreFolder, restoredFileRelativePath );

                                if ( IsInsideRestoreFolder( targetPath ) == false )
                                {
                                    throw new IOException( string.Format( "Invalid part name [{0}]", restoredFileRelativePath ) );
                                }

                                this.ExtractPartToFile( part, targetPath );
                                restoredFiles.Add( restoredFileRelativePath, targetPath );
                                MyDebug.WriteLine( "Restore [{0}]", targetPath );
                            }
                            catch (ThreadAbortException)
                            {
                                MyDebug.WriteLine( "Canceled" );
                            }
                            catch (Exception ex)
                            {
                                if ( targetPath.Length == 0 )
                                {
                                    ErrorMessage.ShowErrorMessage( "READ_ARCHIVE_ERROR", ErrorCode.RestoreFile, ex );
                                }
                                else
                                {
                                    ErrorMessage.ShowErrorMessageFile( "READ_ARCHIVE_ERROR", targetPath, ErrorCode.RestoreFile, ex );
                                }
                            }
                        }

                        SetProgress( _currentProgress + 1 );
                    }

                    // board.xml
                    if ( doc == null )
                    {
                        ErrorMessage.ShowErrorMessage( "READ_ARCHIVE_ERROR", ErrorCode.RestoreXmlNotFound );
                        return;
                    }

                    this._progressWindow.Dispatcher.Invoke( new DeserializeHandler( this.Deserialize ), new object[] { doc, restoredFiles, inkStrokes } );

                } // package.Close()
            }
            catch (ThreadAbortException)
            {
                MyDebug.WriteLine( "Canceled" );

            }
            catch (Exception ex)
            {
                MyDebug.WriteLine( "Exception {0}.\r\n IsCanceled [{1}] ", ex, _progressWindow.IsCanceled );

                if ( _progressWindow.IsCanceled == false )
                {
                    ErrorMessage.ShowErrorMessage( "READ_ARCHIVE_ERROR", ErrorCode.Archive, ex );
                }

            }
            finally
            {
                MyDebug.WriteLine( "Finally" );

                this.SignalThreadEndEvent();
                Done();
            }
        }

        void RestoreGadgetSettings( Board board,XDocument doc, Dictionary<string, string> restoredFiles )
        {
            try
            {
                XElement boardElm = XmlHelper.SelectSingleNode(doc, "Board");

                XElement gadgetsElm = XmlHelper.SelectSingleNode(boardElm, "Gadgets");

                List<XElement> archiveGadgetElements;
                List<Gadget.IGadgetFactoryArchive> archiveGadgetFactories;
                List<Guid> archiveGadgetStorageGuids;

                GetArchiveGadgets( gadgetsElm, board, out archiveGadgetElements, out archiveGadgetFactories, true, out archiveGadgetStorageGuids, this._guidChangeDic );

                for (int i = 0; i < archiveGadgetElements.Count; i++)
                {
                    try
                    {
                        var element = archiveGadgetElements[i];
                        var factory = archiveGadgetFactories[i];
                        var sg = board.GetStorage( archiveGadgetStorageGuids[ i ] );

                        if (factory.RestoreGadget(element, sg, restoredFiles) == false)
                        {
                            MyDebug.WriteLine( "Remove element {0}", element );

                            element.Parent.Remove();
                        }
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine( ex );
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.ShowErrorMessage( "READ_ARCHIVE_ERROR", ErrorCode.DeserializeBoard, ex, "" );
            }
        }

        private bool IsInsideRestoreFolder( string path )
        {
            string baseFull = Path.GetFullPath( this.restoreFolder );
            if ( baseFull.EndsWith( Path.DirectorySeparatorChar.ToString() ) == false )
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath( path ).StartsWith( baseFull, StringComparison.OrdinalIgnoreCase );
        }

        private void ExtractPartToFile( PackagePart packagePart, string targetPath)
        {
            using (FileStream outFile = new FileStream( targetPath, FileMode.Create ) )
            {
                CopyStream( packagePart.GetStream(), outFile );
            }
        }

        #endregion Methods
    }
}
#endif
