/*
 * Wraps an Evernote Resource as a cache entry, links it to its owning note, and manages an
 * editable working copy of its file. UpdateServiceToCache records the owning note's cache guid and
 * adds this resource to that note's list, and UpdateCacheToService maps the cache guid back to the
 * note's service guid. CreateCopy places a copy in the cache's copy directory and records its hash
 * and write time. UpdateFromCopy later checks write time, then hash, and when the content has
 * changed it writes the copy back over the cached file and returns a new Resource carrying the new
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;

using Evernote.EDAM.Type;
using Evernote.EDAM.NoteStore;

using EvernoteLib;

namespace EvernoteLib {
    public class ResourceCache : CacheType<Resource>
    {
        /// <summary>
        /// Excluded from XML serialization; it only aliases ServiceInstance from the base type.
        /// </summary>
        [XmlIgnore]
        public Resource Resource
        {
            get { return ServiceInstance; }
            set { ServiceInstance = value; }
        }
        override public string ServiceGuid
        {
            get { return Resource.Guid; }
        }

        public string NoteCacheGuid { get; set; }

        public string AlternativeFileName { get; set; }
        
        public override string Name
        {
            get { return FileName; }
        }

        public string FileName
        {
            get
            {
                // Precedence: a non-empty AlternativeFileName wins, then the resource attributes'
                // FileName, else null (for example, no alternative name and null Attributes gives
                // null).
                if (!string.IsNullOrEmpty(AlternativeFileName))
                {
                    return AlternativeFileName;
                }
                else if (Resource.Attributes != null)
                {
                    return Resource.Attributes.FileName;
                }
                else
                {
                    return null;
                }
            }
        }

        public override void UpdateServiceToCache(EvernoteCache cache)
        {
            // Resource.NoteGuid must match a note already in NotesDic. The note's list is created
            // lazily, and the Contains check keeps repeated calls from adding this resource twice.
            NoteCache noteCache = cache.NotesDic.ValueFromServiceGuid(Resource.NoteGuid);
            this.NoteCacheGuid = noteCache.CacheGuid;
            if (noteCache.ResourcesCacheGuid == null) noteCache.ResourcesCacheGuid = new List<string>();
            if (!noteCache.ResourcesCacheGuid.Contains(base.CacheGuid))
            {
                noteCache.ResourcesCacheGuid.Add(base.CacheGuid);
            }
        }
        public override void UpdateCacheToService(EvernoteCache cache)
        {
            // If the note cannot be resolved, the exception is only logged and Resource.NoteGuid
            // stays unchanged; the lookup in the catch block only writes a debug line.
            try
            {
                NoteCache noteCache = cache.NotesDic.ValueFromGuid(NoteCacheGuid);
                Resource.NoteGuid = noteCache.ServiceGuid;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);

                NoteCache note;
                if (cache.TryGetNoteFromeGuid(Resource.Guid, out note))
                {
                    MyDebug.WriteLine("Note found " + note);
                }
            }
        }


        /// <summary>
        /// Path is relative to the cache and resolved through FullPathFromRelativePath. The Copy*
        /// properties describe the working copy as of the last CreateCopy or UpdateFromCopy and are
        /// cleared together when the copy disappears.
        /// </summary>
        public string Path { get; set; }
        public string CopyPath { get; set; }
        public string CopyHash { get; set; }
        public long CopyLastWrittenTime { get; set; }

        public string GetFullPath()
        {
            return this.EvernoteCache.FullPathFromRelativePath(this.Path);
        }
        public string CreateCopy()
        {
            string dir = this.EvernoteCache.ResourceCopyDir;
            Directory.CreateDirectory(dir);
            string srcPath = this.EvernoteCache.FullPathFromRelativePath(this.Path);
            // Without a FileName, the copy takes the cached source file's own name.
            string copyName = System.IO.Path.GetFileName(FileName ?? srcPath);
            string copyPath = System.IO.Path.Combine(dir, copyName);
            // Name collisions get a counter: if "a.png" exists, "a[1].png", "a[2].png" and so on
            // are tried until one is free.
            if (File.Exists(copyPath))
            {
                int number = 1;
                string baseName = System.IO.Path.GetFileNameWithoutExtension(copyName);
                string extName = System.IO.Path.GetExtension(copyName);
                do
                {
                    copyName = baseName + "[" + number + "]" + extName;
                    copyPath = System.IO.Path.Combine(dir, copyName);
                    number++;
                } while (File.Exists(copyPath));
            }
            File.Copy(srcPath, copyPath);
            // The hash comes from the source just copied, so it matches the copy's content at this
            // moment.
            this.CopyHash = EvernoteUtility.HashToString(EvernoteUtility.HashFromFile(srcPath));
            this.CopyPath = copyPath;
            // The stored value is the UTC last-write time as a Windows file time; UpdateFromCopy
            // compares it before doing any hashing.
            this.CopyLastWrittenTime = GetLastWrittenTime(copyPath);

            MyDebug.WriteLine("CreateCopy: Path [{0}] Hash [{1}]", CopyPath, CopyHash);
            return copyPath;
        }
        /// <summary>
        /// Reuses the recorded path without checking that the file still exists; UpdateFromCopy
        /// clears it once it finds the file gone.
        /// </summary>
        public string GetOrCreateCopyPath()
        {
            string path;
            if (string.IsNullOrEmpty(this.CopyPath))
            {
                path = CreateCopy();
            }
            else
            {
                path = this.CopyPath;
            }
            return path;
        }

        /// <summary>
        /// Returns null when there is no copy, the copy is missing, its write time is unchanged, or
        /// its hash is unchanged; only changed content yields a Resource.
        /// </summary>
        public Resource UpdateFromCopy()
        {
            Resource result = null;
            if (!string.IsNullOrEmpty(this.CopyPath))
            {
                if (File.Exists(this.CopyPath))
                {
                    long written = GetLastWrittenTime(this.CopyPath);
                    if (written != this.CopyLastWrittenTime)
                    {
                        // Stored before the hash comparison, so a file that was only touched is
                        // not re-read on the next call.
                        this.CopyLastWrittenTime = written;
                        byte[] copy = File.ReadAllBytes(this.CopyPath);
                        byte[] copyHash = EvernoteUtility.GetHash(copy);
                        string copyHashString = EvernoteUtility.HashToString(copyHash);
                        if (copyHashString != this.CopyHash)
                        {
                            MyDebug.WriteLine("UpdateFromCopy: Hash is changed. path [{0}] hash [{1}] -> [{2}]", CopyPath, CopyHash, copyHashString);
                            string srcPath = this.EvernoteCache.FullPathFromRelativePath(this.Path);
                            // Overwrites the cached source so the cache holds the edited content.
                            File.Copy(this.CopyPath, srcPath, true);

                            result = CloneResourceWithoutData(this.Resource);
                            result.Data = new Data();
                            result.Data.Size = copy.Length;
                            result.Data.Body = copy;
                            result.Data.BodyHash = copyHash;
                            // Attributes are replaced by a fresh object that holds only FileName.
                            result.Attributes = new ResourceAttributes();
                            result.Attributes.FileName = FileName;
                            this.CopyHash = copyHashString;
                        }
                        else
                        {
                            MyDebug.WriteLine("UpdateFromCopy: Hash is not changed. path [{0}]", CopyPath);
                        }
                    }
                    else
                    {
                        MyDebug.WriteLine("UpdateFromCopy: written time is not changed. path [{0}]", CopyPath);
                    }
                }
                else
                {
                    MyDebug.WriteLine("UpdateFromCopy: file not exist [{0}]", CopyPath);
                    this.CopyPath = null;
                    this.CopyHash = null;
                    this.CopyLastWrittenTime = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only Duration, Height, Width, Mime and NoteGuid; Guid, Data and Attributes are
        /// left unset.
        /// </summary>
        private static Resource CloneResourceWithoutData(Resource from)
        {
            return new Resource() { Duration = from.Duration, Height = from.Height, Width = from.Width, Mime = from.Mime, NoteGuid = from.NoteGuid };
        }
        /// <summary>
        /// Returns 0 on any failure, which is also the value stored after a reset.
        /// </summary>
        private long GetLastWrittenTime(string path)
        {
            long result;
            try
            {
                FileInfo info = new FileInfo(path);
                result = info.LastWriteTimeUtc.ToFileTime();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return 0;
            }
            return result;
        }
        /// <summary>
        /// Returns false for an empty Path or for any exception raised while resolving or checking
        /// the path.
        /// </summary>
        public bool FileExists()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.Path))
                {
                    string fullPath = GetFullPath();
                    return File.Exists(fullPath);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
            return false;
        }
    }
}
