// A plain stand-in for Aspose.Email's PersonalStorage, written for this program from the form's
// calls. Aspose.Email needs a paid licence and no served package writes PST files, so the store
// is no PST: it keeps its display name and folder tree in a plain text file of its own, one line
// for the name, then a line for each folder: its depth, container class and name, tab-separated.
// A predefined folder is a folder of that name under the root, with the container class of its
// type.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Email.Outlook.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public enum StandardIpmFolder
    {
        Appointments,
        Contacts,
        Journal,
        Notes,
        Inbox,
        Outbox,
        SentItems,
        Drafts,
        Tasks
    }

    public class PersonalStorage : IDisposable
    {
        private string path;
        private bool writable;
        private MessageStore store;
        private FolderInfo rootFolder;

        private PersonalStorage(string path, bool writable)
        {
            this.path = path;
            this.writable = writable;
            this.store = new MessageStore();
            this.rootFolder = new FolderInfo("", "", null);
        }

        public MessageStore Store
        {
            get
            {
                return this.store;
            }
        }

        public FolderInfo RootFolder
        {
            get
            {
                return this.rootFolder;
            }
        }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            // This stub ignores the version argument and writes only its own text file; Aspose
            // uses the version to choose the PST format.
            PersonalStorage storage = new PersonalStorage(path, true);
            storage.Save();
            return storage;
        }

        public static PersonalStorage FromFile(string path, bool writable)
        {
            PersonalStorage storage = new PersonalStorage(path, writable);
            string[] lines = File.ReadAllLines(path);
            storage.store.ChangeDisplayName(lines[0]);
            List<FolderInfo> parents = new List<FolderInfo> { storage.rootFolder };
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(new char[] { '\t' }, 3);
                int depth = int.Parse(fields[0]);
                parents.RemoveRange(depth + 1, parents.Count - depth - 1);
                parents.Add(parents[depth].AddSubFolder(fields[2], fields[1]));
            }
            return storage;
        }

        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folderType)
        {
            foreach (FolderInfo folder in this.rootFolder.EnumerateFolders())
            {
                if (folder.DisplayName == name)
                {
                    return folder;
                }
            }
            return this.rootFolder.AddSubFolder(name, ContainerClassOf(folderType));
        }

        private static string ContainerClassOf(StandardIpmFolder folderType)
        {
            switch (folderType)
            {
                case StandardIpmFolder.Appointments:
                    return "IPF.Appointment";
                case StandardIpmFolder.Contacts:
                    return "IPF.Contact";
                case StandardIpmFolder.Journal:
                    return "IPF.Journal";
                case StandardIpmFolder.Notes:
                    return "IPF.StickyNote";
                case StandardIpmFolder.Tasks:
                    return "IPF.Task";
                default:
                    return "IPF.Note";
            }
        }

        public void Dispose()
        {
            if (this.writable)
            {
                this.Save();
            }
        }

        private void Save()
        {
            List<string> lines = new List<string> { this.store.DisplayName };
            this.rootFolder.WriteTo(lines, 0);
            File.WriteAllLines(this.path, lines);
        }
    }

    public class MessageStore
    {
        private string displayName;

        public MessageStore()
        {
            this.displayName = "";
        }

        internal string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public void ChangeDisplayName(string name)
        {
            this.displayName = name;
        }
    }

    public class FolderInfo
    {
        private string displayName;
        private string containerClass;
        private FolderInfo parentFolder;
        private List<FolderInfo> subFolders;

        internal FolderInfo(string displayName, string containerClass, FolderInfo parentFolder)
        {
            this.displayName = displayName;
            this.containerClass = containerClass;
            this.parentFolder = parentFolder;
            this.subFolders = new List<FolderInfo>();
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public IEnumerable<FolderInfo> EnumerateFolders()
        {
            return this.subFolders.ToArray();
        }

        public FolderInfo AddSubFolder(string name)
        {
            return this.AddSubFolder(name, "");
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            FolderInfo folder = new FolderInfo(name, containerClass, this);
            this.subFolders.Add(folder);
            return folder;
        }

        /// <summary>
        /// The display names from below the root down to this folder, joined with
        /// Path.DirectorySeparatorChar; "" for the root.
        /// </summary>
        public string RetrieveFullPath()
        {
            if (this.parentFolder == null)
            {
                return "";
            }
            string parentPath = this.parentFolder.RetrieveFullPath();
            return parentPath == "" ? this.displayName : parentPath + Path.DirectorySeparatorChar + this.displayName;
        }

        internal void WriteTo(List<string> lines, int depth)
        {
            foreach (FolderInfo folder in this.subFolders)
            {
                lines.Add(depth + "\t" + folder.containerClass + "\t" + folder.displayName);
                folder.WriteTo(lines, depth + 1);
            }
        }
    }
}
