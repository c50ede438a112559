/*
 * Drives the converter's form through its buttons under xUnit and checks the files it leaves on
 * disk. Each test gets fresh temporary source and output folders, builds the form on the source
 * folder with Program.CreateForm, shows it, and clicks buttons found by control name. Clicks that
 * open dialogs run inside Dialogs.Answer calls. The first test converts a mix of .eml files and
 * reads each .msg back with MsgReader's Storage.Message; the other two check how Start and Cancel
 * close the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MsgReader.Outlook;
using Xunit;

namespace EMLtoMSGConverter.Tests
{
    public class ConvertTests : IDisposable
    {
        /// <summary>
        /// One multipart message covers most fields at once: an RFC 2047 encoded sender name, one
        /// address each for To, Cc and Bcc (the Bcc has no display name), a Date with a zero
        /// offset, an HTML part, a base64 attachment with a file name, and a second attachment
        /// without one, which the Single() check below expects to be left out of the .msg.
        /// </summary>
        private const string FullEml =
            "From: =?UTF-8?Q?J=C3=B6rg_Sender?= <sender@example.com>\r\n" +
            "To: Ann To <ann@example.com>\r\n" +
            "Cc: Carl Cc <carl@example.com>\r\n" +
            "Bcc: dora@example.com\r\n" +
            "Subject: Report\r\n" +
            "Date: Tue, 01 Dec 2026 10:30:00 +0000\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n" +
            "--XX\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<p>Hello <b>world</b></p>\r\n" +
            "--XX\r\nContent-Type: application/octet-stream\r\n" +
            "Content-Disposition: attachment; filename=\"notes.txt\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\naGVsbG8=\r\n" +
            "--XX\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment\r\n\r\nunnamed\r\n--XX--\r\n";

        private readonly string root;
        private readonly string source;
        private readonly string output;

        public ConvertTests()
        {
            // xUnit makes a new instance for each test, so every test gets its own folder under
            // the temp path, and Dispose deletes the whole tree.
            this.root = Path.Combine(Path.GetTempPath(), "emltomsg-" + Guid.NewGuid().ToString("N"));
            this.source = Path.Combine(this.root, "source");
            this.output = Path.Combine(this.root, "output");
            Directory.CreateDirectory(Path.Combine(this.source, "sub"));
            Directory.CreateDirectory(this.output);
        }

        public void Dispose()
        {
            Directory.Delete(this.root, true);
        }

        private static string TextEml(string subject, string body)
        {
            // The message has no Content-Type header, so MIME treats its body as text/plain; the
            // empty line ends the headers.
            return "From: x@example.com\r\nTo: y@example.com\r\nSubject: " + subject + "\r\n\r\n" + body + "\r\n";
        }

        private static Button FindButton(Form form, string name)
        {
            // The search also covers nested controls. Indexing throws when no control has that
            // name, and the cast throws when the control is not a Button.
            return (Button)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void BrowseThenStartWritesEachEmlAsMsg()
        {
            File.WriteAllText(Path.Combine(this.source, "a.eml"), FullEml);
            // The extension is upper case, and the check on the sub folder below expects X.msg,
            // which keeps the base name's case.
            File.WriteAllText(Path.Combine(this.source, "sub", "X.EML"), TextEml("upper", "plain body"));
            File.WriteAllText(Path.Combine(this.source, "sub", "page.eml"), TextEml("page", "<html>text</html>"));
            File.WriteAllText(Path.Combine(this.source, "sub", "raw.eml"), "Subject: raw\r\nContent-Type: application/octet-stream\r\n\r\nraw data\r\n");
            File.WriteAllText(Path.Combine(this.source, "sub", "readme.txt"), "not mail");
            string many = Path.Combine(this.source, "many");
            Directory.CreateDirectory(many);
            // Thirty-one messages go into one folder, and the test expects 30 .msg files to come
            // out of it.
            for (int i = 0; i < 31; i++)
            {
                File.WriteAllText(Path.Combine(many, i + ".eml"), TextEml("n" + i, "body"));
            }
            ExportOSTtoPSTData form = Program.CreateForm(this.source);
            form.Show();

            // Browse picks the output folder, and the destination text box must then hold exactly
            // that path.
            Dialogs.Answer("OK", 1, () => FindButton(form, "BrowseButton").PerformClick(), this.output);
            Assert.Equal(this.output, form.Controls.Find("textBox1", true)[0].Text);
            Assert.Equal(2, Dialogs.Answer("OK", 2, () => FindButton(form, "StartButton").PerformClick()));

            using (Storage.Message message = new Storage.Message(Path.Combine(this.output, "a.msg")))
            {
                Assert.Equal("sender@example.com", message.Sender.Email);
                Assert.Equal("Jörg Sender", message.Sender.DisplayName);
                Assert.Equal("Report", message.Subject);
                // The Date header gives 10:30 +0000, and the parser keeps it as local time. Both
                // values are therefore turned back into UTC before the comparison, so the check
                // holds in any time zone.
                Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc), message.SentOn.Value.ToUniversalTime());
                Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc), message.ReceivedOn.Value.ToUniversalTime());
                Assert.Contains("Hello <b>world</b>", message.BodyHtml);
                // 0E07 is PR_MESSAGE_FLAGS, and its bit 1 is MSGFLAG_READ, so a.msg must be marked
                // as read.
                Assert.Equal(1, (int)message.GetMapiProperty("0E07") & 1);
                // The Bcc entry has an empty display name, which gives the two spaces. Sorting
                // makes the check independent of recipient order.
                Assert.Equal(
                    new[] { "ann@example.com Ann To To", "carl@example.com Carl Cc Cc", "dora@example.com  Bcc" },
                    message.Recipients.Select(recipient => recipient.Email + " " + recipient.DisplayName + " " + recipient.Type).OrderBy(text => text));
                Storage.Attachment attachment = (Storage.Attachment)message.Attachments.Single();
                Assert.Equal("notes.txt", attachment.FileName);
                Assert.Equal("hello", System.Text.Encoding.ASCII.GetString(attachment.Data));
            }
            using (Storage.Message message = new Storage.Message(Path.Combine(this.output, "sub", "X.msg")))
            {
                Assert.Equal("upper", message.Subject);
                Assert.Equal("plain body", message.BodyText.Trim());
            }
            using (Storage.Message message = new Storage.Message(Path.Combine(this.output, "sub", "page.msg")))
            {
                Assert.Contains("<html>text</html>", message.BodyHtml);
            }
            using (Storage.Message message = new Storage.Message(Path.Combine(this.output, "sub", "raw.msg")))
            {
                // The only part of raw.eml is application/octet-stream with no disposition, and
                // its content is expected as the plain-text body.
                Assert.Equal("raw data", message.BodyText.Trim());
            }
            // Ordinal order puts the upper-case X ahead of lower-case names. readme.txt must
            // produce no .msg.
            Assert.Equal(new[] { "X.msg", "page.msg", "raw.msg" }, Directory.GetFiles(Path.Combine(this.output, "sub")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal(30, Directory.GetFiles(Path.Combine(this.output, "many"), "*.msg").Length);
            form.Close();
        }

        [Fact]
        public void StartWithoutDestinationClosesTheForm()
        {
            ExportOSTtoPSTData form = Program.CreateForm(this.source);
            form.Show();
            FindButton(form, "StartButton").PerformClick();
            // With no destination chosen, Start is expected to close and dispose the form without
            // any dialog being answered.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void CancelClosesOnlyWhenAnsweredYesAndStopsTheConversion()
        {
            for (int i = 0; i < 30; i++)
            {
                File.WriteAllText(Path.Combine(this.source, i + ".eml"), TextEml("n" + i, "body"));
            }
            ExportOSTtoPSTData form = Program.CreateForm(this.source);
            form.Show();
            Button cancel = FindButton(form, "btnCancel");
            Assert.Equal(1, Dialogs.Answer("No", 1, () => cancel.PerformClick()));
            Assert.False(form.IsDisposed);
            Dialogs.Answer("OK", 1, () => FindButton(form, "BrowseButton").PerformClick(), this.output);
            Dialogs.Answer("OK", 1, () => FindButton(form, "StartButton").PerformClick());
            Assert.Equal(1, Dialogs.Answer("Yes", 1, () => cancel.PerformClick()));
            Assert.True(form.IsDisposed);
            // Starting from -1 forces at least one pass. Each pass pumps the message loop 25 times
            // with a 20 ms sleep between, about half a second, and the loop ends once the .msg
            // count stays the same across a whole pass, so files still being written after the
            // cancel are counted.
            int written = -1;
            while (written != Directory.GetFiles(this.output, "*.msg").Length)
            {
                written = Directory.GetFiles(this.output, "*.msg").Length;
                for (int k = 0; k < 25; k++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            }
            // At most 29 of the 30 files may exist, which shows that the cancel stopped the
            // conversion before it finished.
            Assert.InRange(written, 0, 29);
        }
    }
}
