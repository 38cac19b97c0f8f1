/*
 * Runs FileImageExtractor.CreateCache on a separate STA thread and waits up to three seconds for
 * it. The inputs are handed over through fields because ThreadStart takes no arguments, and the
 * worker writes its result flags back into fields. After the wait, the caller reads whatever flags
 * have been set, so a timeout or failure reports false unless a flag was already written.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using BulletinBoard;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Share;
using System.Windows.Controls;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    class FileImageExtractorThread
    {
        IShellFile shellFile;
        bool saveThumbnail;
        bool iconSaved;
        bool thumbnailSaved;
        IGadgetStorage storage;
        string iconFileName;
        string thumbnailFileName;

        public void CreateCache(IShellFile shellFile, bool saveThumbnail,
            out bool iconSaved, out bool thumbnailSaved, IGadgetStorage storage, string iconFileName, string thumbnailFileName)
        {
            this.shellFile = shellFile;
            this.saveThumbnail = saveThumbnail;
            this.storage = storage;
            this.iconFileName = iconFileName;
            this.thumbnailFileName = thumbnailFileName;
            // A fresh thread is started on every call, and the fields are overwritten, so one
            // instance should not run overlapping calls.
            Thread thread = new Thread(new ThreadStart(CreateCacheThread));
            // SetApartmentState must be called before Start to take effect.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // On timeout the worker keeps running, and files may still be written after this
            // method has reported them as unsaved.
            if (!thread.Join(3000))
            {
                MyDebug.WriteLine("FileImageExtractorThread: timeout");
            }
            iconSaved = this.iconSaved;
            thumbnailSaved = this.thumbnailSaved;
        }

        void CreateCacheThread()
        {
            try
            {
                // Any exception is logged here. iconSaved is written only once the icon save
                // completes, and the flags otherwise keep their earlier values.
                FileImageExtractor.CreateCache(shellFile, saveThumbnail,
                    out iconSaved, out thumbnailSaved, storage, iconFileName, thumbnailFileName);
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }
    }
}
