/*
 * Packs the files directly inside a folder into a System.IO.Packaging package, one part per file
 * named after the file, and unpacks such a package back into a folder. Subfolders are not
 * included. startZip and startUnZip share CopyStream for the byte copy.
 */
using System;
using System.Web;

namespace LanteRix
{
    class ZIPBoardData
    {
        public static void startZip(string folderPath, string zipFileName)
        {
            //ファイル一覧を取得する
            System.IO.DirectoryInfo inet_dir = new System.IO.DirectoryInfo(folderPath);
            System.IO.FileInfo[] files = inet_dir.GetFiles();

            // FileMode.Create replaces any existing package file at this path.
            using (System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(zipFileName, System.IO.FileMode.Create))
            {
                foreach (System.IO.FileInfo file in files)
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(file.FullName))
                    {
                        try
                        {
                            // Partの移動先の名前を取得
                            Uri pakPartsUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(System.IO.Path.GetFileName(file.FullName), UriKind.Relative));

                            // Partを追加
                            System.IO.Packaging.PackagePart pp = package.CreatePart(pakPartsUri, "application/octet-stream");

                            //copy
                            CopyStream(fs, pp.GetStream());

                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Does nothing when the package file does not exist. Files in the folder with the same
        /// names are overwritten.
        /// </summary>
        public static void startUnZip(string folderPath, string zipFileName)
        {
            if (System.IO.File.Exists(zipFileName))
            {
                using (System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(zipFileName))
                {
                    foreach (System.IO.Packaging.PackagePart pp in package.GetParts())
                    {
                        //元パスを取得
                        Uri oldPath = pp.Uri;

                        //ファイル名が%CFか(alternativeか決めるときにでるな。。))
                        string fileName = System.IO.Path.GetFileName(HttpUtility.UrlDecode(oldPath.ToString()));

                        // Part URIs are escaped, so the name is URL-decoded and the leading slash
                        // is dropped: the part "/my%20file.txt" is written as "my file.txt" inside
                        // folderPath.
                        string toPath = System.IO.Path.Combine(folderPath, fileName);

                        //Partを出力
                        try
                        {
                            using (System.IO.FileStream fs = new System.IO.FileStream(toPath, System.IO.FileMode.Create))
                            {
                                CopyStream(pp.GetStream(), fs);
                            }
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies in 1000-byte chunks until Read returns 0; a 2500-byte source is written as 1000,
        /// 1000 and 500 bytes. Neither stream is closed here.
        /// </summary>
        private static void CopyStream(System.IO.Stream source, System.IO.Stream target)
        {
            const int bufSize = 1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
                target.Write(buf, 0, bytesRead);
        }
    }
}
