/*
 * Tests helper methods of the export form, each test instance using a fresh temporary folder that
 * the constructor creates with a sub directory and Dispose deletes recursively. The tests cover
 * header mapping, store path naming, text conversion, node lookup and byte writing.
 */
using System;
using System.IO;
using Aspose.Email.Outlook;
using LumiSoft.Net.Mime;
using Xunit;

namespace EMLtoMSGConverter.Tests
{
    public class HelperTests : IDisposable
    {
        private readonly string folder;

        public HelperTests()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "emltomsg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.folder, "sub"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void GetMessageHeaderFallsBackOnTheAddressForAnUnnamedSender()
        {
            string file = Path.Combine(this.folder, "m.eml");
            // The From line has no display name, so the sender name must fall back to the bare
            // address, and the subject is an encoded word.
            File.WriteAllText(file, "From: bare@example.com\r\nTo: Ann <ann@example.com>\r\nSubject: =?UTF-8?Q?Gr=C3=BC=C3=9Fe?=\r\nDate: Tue, 01 Dec 2026 10:30:00 +0000\r\n\r\nbody\r\n");
            MapiMessage message = new MapiMessage();
            new ExportOSTtoPSTData().GetMessageHeader(Mime.Parse(file), message);
            Assert.Equal("bare@example.com", message.SenderName);
            Assert.Equal("bare@example.com", message.SenderEmailAddress);
            Assert.Equal("Grüße", message.Subject);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc), message.ClientSubmitTime.ToUniversalTime());
            Assert.Equal(message.ClientSubmitTime, message.DeliveryTime);
        }

        [Fact]
        public void GetPSTPathAppendsTheTimeWhenTheStoreExists()
        {
            ExportOSTtoPSTData form = new ExportOSTtoPSTData();
            PrivateField.Set(form, "outputFolder", this.folder);
            form.DestinationStoreName = "Mail";
            // With no Mail.pst in the folder yet, the plain name is returned, joined with a
            // backslash.
            string plain = form.getPSTPath("");
            Assert.Equal(this.folder + "\\Mail.pst", plain);
            File.WriteAllText(plain, "");
            // The empty file now counts as an existing store, so another name comes back; only its
            // prefix and extension are checked because the added time varies.
            string other = form.getPSTPath("");
            Assert.NotEqual(plain, other);
            Assert.StartsWith(this.folder + "\\Mail", other);
            Assert.EndsWith(".pst", other);
        }

        [Fact]
        public void ConvertHtmlToTextBreaksLinesAndDropsTags()
        {
            // The exact expected string fixes the tabs after cells and the carriage returns at
            // block ends, while the tags leave no text.
            Assert.Equal("\ra\tb\t\r\r\rc\r", ExportOSTtoPSTData.ConvertHtmlToText("<table>\n<tr><td>a</td><td>b</td></tr></table><p class=\"x\">c</p><span>"));
            // Both exclamation marks go but the spaces stay, leaving a double space.
            Assert.Equal("hi  there a-b", new ExportOSTtoPSTData().RemoveSpecialCharacters("hi !! there a-b"));
        }

        [Fact]
        public void GetNodeFromPathFindsTheNodeWithThatFullPath()
        {
            ExportOSTtoPSTData form = Program.CreateForm(this.folder);
            // The lookup gets the absolute path, and a path that merely starts with it must give
            // null.
            string sub = Path.Combine(Path.GetFullPath(this.folder), "sub");
            Assert.Equal("sub", form.GetNodeFromPath(form.treeView.Nodes, sub).Text);
            Assert.Null(form.GetNodeFromPath(form.treeView.Nodes, sub + "x"));
        }

        [Fact]
        public void ByteArrayToFileReportsWhetherItWrote()
        {
            ExportOSTtoPSTData form = new ExportOSTtoPSTData();
            string file = Path.Combine(this.folder, "data.bin");
            Assert.True(form.ByteArrayToFile(file, new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            // A missing parent directory yields false rather than an exception.
            Assert.False(form.ByteArrayToFile(Path.Combine(this.folder, "missing", "data.bin"), new byte[] { 1 }));
        }
    }
}
