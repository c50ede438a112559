/*
 * Builds a store file through the export form, adds nested folders and releases it, then opens the
 * same path again. It checks that the folders survive and that repeating the folder calls adds
 * nothing. Each instance gets its own temporary path, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Email.Outlook.Pst;
using Xunit;

namespace EMLtoMSGConverter.Tests
{
    public class PstTests : IDisposable
    {
        private readonly string file;

        public PstTests()
        {
            this.file = Path.Combine(Path.GetTempPath(), "emltomsg-" + Guid.NewGuid().ToString("N") + ".pst");
        }

        public void Dispose()
        {
            File.Delete(this.file);
        }

        /// <summary>
        /// Gives the display names of direct children only, in enumeration order.
        /// </summary>
        private static string[] FolderNames(FolderInfo folder)
        {
            return folder.EnumerateFolders().Select(child => child.DisplayName).ToArray();
        }

        [Fact]
        public void StoreKeepsItsFoldersWhenOpenedAgain()
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            ExportOSTtoPSTData form = new ExportOSTtoPSTData();
            form.CreatePST(this.file, "Archive");
            Assert.Equal("Inbox" + separator + "Work", form.initFolder("Inbox" + separator + "Work"));
            Assert.Equal("A" + separator + "B", form.AddFolder("A" + separator + "B", ""));
            // The store is released before its file is read as text and before it is opened again.
            form.ReleaseStore();
            string[] classes = { "0\tIPF.Appointment\tCalendar", "0\tIPF.Contact\tContacts", "0\tIPF.Journal\tJournal", "0\tIPF.Note\tSent Items", "0\tIPF.Note\tOutbox", "0\tIPF.Note\tDrafts", "0\tIPF.Note\tInbox", "0\tIPF.Note\tA" };
            // Top-level folders show as lines of 0, class and name joined by tabs; A got IPF.Note
            // although AddFolder was given an empty class.
            Assert.Equal(classes, File.ReadAllLines(this.file).Where(line => line.StartsWith("0\t")));

            form.CreatePST(this.file, "Archive");
            PersonalStorage store = (PersonalStorage)PrivateField.Get(form, "normalpststore");
            FolderInfo inbox = store.RootFolder.EnumerateFolders().Single(folder => folder.DisplayName == "Inbox");
            string[] expected = { "Calendar", "Contacts", "Journal", "Sent Items", "Outbox", "Drafts", "Inbox", "A" };
            Assert.Equal(expected, FolderNames(store.RootFolder));
            Assert.Equal(new[] { "Work" }, FolderNames(inbox));
            Assert.Equal("Inbox" + separator + "Work", form.initFolder("Inbox" + separator + "Work"));
            // Adding the existing folder with another class must leave the root list unchanged, as
            // the next assertion checks.
            Assert.Equal("A" + separator + "B", form.AddFolder("A" + separator + "B", "IPF.Contact"));
            Assert.Equal(expected, FolderNames(store.RootFolder));
            Assert.Equal(new[] { "Work" }, FolderNames(inbox));
            form.ReleaseStore();
        }
    }
}
