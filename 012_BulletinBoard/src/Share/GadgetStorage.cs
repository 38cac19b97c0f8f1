using System;
using System.Collections.Generic;
using System.IO;
using BulletinBoard.Gadget;

namespace BulletinBoard.Share
{
    public class GadgetStorage : IGadgetStorage
    {
        public GadgetStorage( string rootDir, Guid guid )
        {
            this.RootDir = rootDir;
            this.GadgetGuid = guid;
        }

        /// <summary>
        /// Rooted paths pass through unchanged, so callers can use either relative names or
        /// absolute paths.
        /// </summary>
        public string GetPath( string path )
        {
            if ( Path.IsPathRooted( path ) )
            {
                return path;
            }
            else
            {
                return Path.Combine( this.RootDir, path );
            }
        }

        public string RootDir{ get; private set; }

        public Guid GadgetGuid { get; private set; }

        public void Rename( string fileNameFrom, string fileNameTo )
        {
            string pathFrom = this.GetPath( fileNameFrom );
            string pathTo = this.GetPath( fileNameTo );
            File.Move( pathFrom, pathTo );
        }

        public override string ToString()
        {
            return string.Format( "GadgetStorage({0})", this.RootDir );
        }

        public void Create( string file, Stream content )
        {
            // The root directory is created on demand and the source stream is rewound, so a
            // stream that was read before is copied whole.
            Directory.CreateDirectory( this.RootDir );
            content.Seek( 0, SeekOrigin.Begin );

            using ( FileStream fileStream = new FileStream( this.GetPath( file ), FileMode.Create, FileAccess.ReadWrite ) )
            {
                StorageHelper.CopyStream( content, fileStream );
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the file already exists. Any other IOException
        /// also returns false.
        /// </summary>
        public bool CreateNew( string file, Stream content )
        {
            Directory.CreateDirectory( this.RootDir );
            content.Seek( 0, SeekOrigin.Begin );

            try
            {
                using ( FileStream fileStream = new FileStream( this.GetPath( file ), FileMode.CreateNew, FileAccess.Write ) )
                {
                    StorageHelper.CopyStream( content, fileStream );
                }
                return true;
            }
            catch ( IOException )
            {
                return false;
            }
        }

        public void DeleteFile( string file )
        {
            File.Delete( this.GetPath( file ) );
        }

        public bool FileExists( string file )
        {
            return File.Exists( this.GetPath( file ) );
        }

        public string[] GetFiles()
        {
            List<string> path = new List<string>();

            if ( Directory.Exists( this.RootDir ) )
            {
                string[] files = Directory.GetFiles( this.RootDir );

                foreach ( string s in files )
                {
                    path.Add( this.GetRelativePath( s ) );
                }
            }

            return path.ToArray();
        }

        /// <summary>
        /// Strips the root prefix wherever it is found in the path, trying the form with a
        /// directory separator first. With no match the path is returned as it is.
        /// </summary>
        public string GetRelativePath( string relativePath )
        {
            string front = this.RootDir + Path.DirectorySeparatorChar;
            int index = relativePath.IndexOf( front );

            if ( 0 <= index )
            {
                return relativePath.Substring( front.Length );
            }

			front = this.RootDir;
			index = relativePath.IndexOf(front);
			if (0 <= index) {
				return relativePath.Substring(front.Length);
			}
	        
			return relativePath;
        }

        /// <summary>
        /// Copys a file from local and returns saved file name.
        /// </summary>
        /// <param name="localPath">Local file full path.</param>
        /// <param name="deleteLocal">A flag whether delete a local file or not.</param>
        /// <returns>A file name saved in this storage.</returns>
        /// <remarks>
        /// If luck that it is saved the same name of file, it is saved after adding a number.
        /// </remarks>
        public string CopyFromLocal( string localPath, bool deleteLocal )
        {
            string file = Path.GetFileName( localPath );

            // When the file is already exist,
            // it creates a file name by adding a number.

            if ( this.FileExists( file ) )
            {
                string fileWithoutExt = Path.GetFileNameWithoutExtension( file );
                string ext = Path.GetExtension( file );

                // Example: "a.txt" taken tries "a0.txt", "a1.txt" and so on. If every name is
                // taken, the original name is kept and the copy throws.
                for ( int i = 0; i < int.MaxValue; i++ )
                {
                    string tmpFile = fileWithoutExt + i.ToString() + ext;
                    if ( !this.FileExists( tmpFile ) )
                    {
                        file = tmpFile;
                        break;
                    }
                }
            }

            // Copy file second

            Directory.CreateDirectory( this.RootDir );
            string to = this.GetPath( file );
            if ( deleteLocal )
            {
                File.Move( localPath, to );
            }
            else
            {
                File.Copy( localPath, to );
            }

            return file;
        }

        public Stream OpenRead( string file )
        {
            string path;

            if ( Path.IsPathRooted( file ) )
            {
                path = file;
            }
            else
            {
                path = Path.Combine( this.RootDir, file );
            }

            // FileShare.ReadWrite lets the file be read while another writer holds it open.
            return new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite );
        }

        public void CopyToLocal( string file, string localPath )
        {
            string path = this.GetPath( file );
            File.Copy( path, localPath );
        }

        /// <summary>
        /// Returns this gadget is empty or not.
        /// </summary>
        /// <returns>If this gadget is empty, it is true.</returns>
        public bool IsEmpty()
        {
            if ( false == Directory.Exists( this.RootDir ) )
            {
                return true;
            }

            string[] files = this.GetFiles();
            return ( 0 == files.Length );
        }

        public void DeleteStorage()
        {
            if ( Directory.Exists( this.RootDir ) )
            {
                MyDebug.WriteLine( "DeleteStorage [{0}]", this.RootDir );
                Directory.Delete( this.RootDir, true );
            }
        }
    }

}
