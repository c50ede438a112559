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
            form.ReleaseStore();

            form.CreatePST(this.file, "Archive");
            PersonalStorage store = (PersonalStorage)PrivateField.Get(form, "normalpststore");
            FolderInfo inbox = store.RootFolder.EnumerateFolders().Single(folder => folder.DisplayName == "Inbox");
            string[] expected = { "Calendar", "Contacts", "Journal", "Sent Items", "Outbox", "Drafts", "Inbox", "A" };
            Assert.Equal(expected, FolderNames(store.RootFolder));
            Assert.Equal(new[] { "Work" }, FolderNames(inbox));
            Assert.Equal("Inbox" + separator + "Work", form.initFolder("Inbox" + separator + "Work"));
            Assert.Equal("A" + separator + "B", form.AddFolder("A" + separator + "B", "IPF.Contact"));
            Assert.Equal(expected, FolderNames(store.RootFolder));
            Assert.Equal(new[] { "Work" }, FolderNames(inbox));
            form.ReleaseStore();
        }
    }
}
