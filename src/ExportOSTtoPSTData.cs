/*
 * Converts .eml files found in the directories of checked tree nodes into .msg files, recreating
 * each directory's position relative to the first listed folder under an output folder the user
 * picks. Browse sets the output folder, and Start launches a BackgroundWorker that runs LoadData.
 * LoadData parses each file with LumiSoft's Mime, copies headers through GetMessageHeader, and
 * copies attachments and body into an Aspose MapiMessage before saving it. The abortprogress field
 * is shared between that worker and the Cancel button and is polled before each folder and file.
 * PST helpers share the normalpststore field, which CreatePST must open before AddFolder or
 * initFolder can walk it and before ReleaseStore disposes it. The remaining static and instance
 * helpers build MIME files, read text, strip HTML and decode strings, and no field ties them to
 * the conversion path.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using Aspose.Email.Outlook.Pst;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Outlook;
using Aspose.Email;
using Aspose.Email.Mail;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using LumiSoft.Net.Mime;

namespace EMLtoMSGConverter
{
    /// <summary>
    /// Conversion dialog whose caller supplies the folder list, tree view, licence mode and store
    /// name through the public properties before the form is shown.
    /// </summary>
    public class ExportOSTtoPSTData : Form
    {
        /// <summary>
        /// Designer container; it is disposed in Dispose only when it was created.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TextBox textBox1;
        private GroupBox groupBox1;
        private LinkLabel linkLabel1;
        private Button BrowseButton;
        private Button StartButton;
        private Button btnCancel;
        private LinkLabel linkLabel2;
        private ProgressBar progressBar1;
        private Label label1;
        private FolderBrowserDialog folderBrowserDialog1;
        private LinkLabel Count_text;
        /// <summary>
        /// Gate for the Start button: empty until a folder is chosen in BrowseButton_Click, and
        /// StartButton_Click closes the form while it is still empty.
        /// </summary>
        private string path;
        /// <summary>
        /// Root directory for output; each converted folder's relative path is appended to it, and
        /// getPSTPath places the store file here.
        /// </summary>
        private string outputFolder;
        private Mime objMime;
        private Thread ThStatus;
        private ThreadStart threadStart;
        private PersonalStorage pststore;
        private PersonalStorage normalpststore;
        private FolderInfo reportfolder;
        private string fileName;
        private int itemCount;
        private string strFolderName;
        private string strItemName;
        /// <summary>
        /// Cancel flag shared across threads: 0 while running and 1 after Cancel is confirmed;
        /// LoadData checks it before each folder and each file.
        /// </summary>
        private int abortprogress;
        private int countstoevent;
        private string logText;
        /// <summary>
        /// Written to nowhere in the shown methods; the conversion reports progress only through
        /// the labels and progress bar.
        /// </summary>
        private StreamWriter logWriter;
        private TreeView tview;
        private string softwareastatus;
        /// <summary>
        /// Store name used by getPSTPath to build the .pst file name.
        /// </summary>
        private string destinationStoreName;
        private string strFilePath;
        /// <summary>
        /// Folders to convert; entry 0's tree path is the root that every other entry's path is
        /// made relative to, so the list must not be empty when LoadData runs.
        /// </summary>
        private List<clsFolderList> folderList;
        private string tpath;

        /// <summary>
        /// Disposes the designer components only on an explicit Dispose call, then lets the base
        /// Form release its own handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the controls, wires Browse, Start and Cancel clicks and
        /// FormClosing, and loads the background image and icon from the form's resources.
        /// ControlBox is false, so the title bar has no close button and the form closes only
        /// through the Start and Cancel handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportOSTtoPSTData));
            this.textBox1 = new TextBox();
            this.groupBox1 = new GroupBox();
            this.BrowseButton = new Button();
            this.linkLabel1 = new LinkLabel();
            this.StartButton = new Button();
            this.btnCancel = new Button();
            this.linkLabel2 = new LinkLabel();
            this.progressBar1 = new ProgressBar();
            this.label1 = new Label();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.Count_text = new LinkLabel();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Enabled = false;
            this.textBox1.Location = new System.Drawing.Point(11, 16);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(501, 32);
            this.textBox1.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.BrowseButton);
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Location = new System.Drawing.Point(9, 44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(605, 56);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            // 
            // BrowseButton
            // 
            this.BrowseButton.Location = new System.Drawing.Point(520, 16);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(75, 32);
            this.BrowseButton.TabIndex = 6;
            this.BrowseButton.Text = "Browse";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new EventHandler(this.BrowseButton_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel1.Location = new System.Drawing.Point(13, 28);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(91, 13);
            this.linkLabel1.TabIndex = 13;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Destination Path";
            // 
            // StartButton
            // 
            this.StartButton.Location = new System.Drawing.Point(222, 257);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(120, 30);
            this.StartButton.TabIndex = 14;
            this.StartButton.Text = "&Start";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new EventHandler(this.StartButton_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(348, 257);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(85, 30);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.CancelButton_Click);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel2.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabel2.Location = new System.Drawing.Point(13, 105);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(40, 13);
            this.linkLabel2.TabIndex = 16;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "Status";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(9, 222);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(603, 18);
            this.progressBar1.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.BorderStyle = BorderStyle.FixedSingle;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 162);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(608, 49);
            this.label1.TabIndex = 18;
            // 
            // Count_text
            // 
            this.Count_text.BackColor = System.Drawing.Color.Transparent;
            this.Count_text.BorderStyle = BorderStyle.FixedSingle;
            this.Count_text.LinkBehavior = LinkBehavior.NeverUnderline;
            this.Count_text.Location = new System.Drawing.Point(8, 126);
            this.Count_text.Name = "Count_text";
            this.Count_text.Size = new System.Drawing.Size(609, 30);
            this.Count_text.TabIndex = 19;
            this.Count_text.TabStop = true;
            this.Count_text.Text = "...";
            // 
            // ExportOSTtoPSTData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Lavender;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(626, 304);
            this.ControlBox = false;
            this.Controls.Add(this.Count_text);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportOSTtoPSTData";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "EML to MSG Converter";
            this.FormClosing += new FormClosingEventHandler(this.ExportOSTtoPSTData_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Tree view supplied by the caller; the conversion itself reads the nodes held in
        /// FolderList, not this property.
        /// </summary>
        public TreeView treeView
        {
            get
            {
                return this.tview;
            }
            set
            {
                this.tview = value;
            }
        }

        /// <summary>
        /// Licence mode string; only the exact value "Full" lifts the 30-file-per-folder limit in
        /// LoadData, and any other value, including null, shows the limit message in
        /// StartButton_Click.
        /// </summary>
        public string SoftwareAs
        {
            get
            {
                return this.softwareastatus;
            }
            set
            {
                this.softwareastatus = value;
            }
        }

        public string DestinationStoreName
        {
            get
            {
                return this.destinationStoreName;
            }
            set
            {
                this.destinationStoreName = value;
            }
        }

        /// <summary>
        /// Path of the source store as set by the caller; the .eml conversion reads directories
        /// from tree node paths instead.
        /// </summary>
        public string SourceOSTPath
        {
            get
            {
                return this.strFilePath;
            }
            set
            {
                this.strFilePath = value;
            }
        }

        /// <summary>
        /// Each entry's TreeNode supplies both the checked state and the FullPath, which LoadData
        /// opens as a directory on disk.
        /// </summary>
        public List<clsFolderList> FolderList
        {
            get
            {
                return this.folderList;
            }
            set
            {
                this.folderList = value;
            }
        }

        public string tempPath
        {
            get
            {
                return this.tpath;
            }
            set
            {
                this.tpath = value;
            }
        }

        /// <summary>
        /// Starts with an empty path so that Start closes the form until a destination folder has
        /// been chosen.
        /// </summary>
        public ExportOSTtoPSTData()
        {
            this.path = "";
            this.fileName = "";
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts the conversion only when a destination exists and the button still reads
        /// "&amp;Start"; in every other case the click closes the form.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.abortprogress = 0;
                if (this.path != "" && this.StartButton.Text == "&Start")
                {
                    // Any mode other than "Full" gets a modal notice first; the worker starts only
                    // after it is dismissed, and LoadData enforces the actual 30-file cap.
                    if (this.SoftwareAs != "Full")
                    {
                        MessageBox.Show("You are using the DEMO version of the product, which exports only 30 Items (EML, MSG, etc. ) in each folder. Please purchase the full version or contact support@emlconverter.example to unlock the full version.");
                    }
                    try
                    {
                        // The conversion runs on a worker thread so the dialog stays responsive;
                        // the handler returns at once, and completion is reported from LoadData.
                        System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                        backgroundWorker.DoWork += this.LoadData;
                        backgroundWorker.RunWorkerAsync();
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                // Reached when no destination folder has been chosen.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread, so every control access is marshalled with Invoke
        /// when InvokeRequired. Exceptions for a single file or folder are swallowed, and the
        /// completion message is shown regardless. Cancel stops it before the next file, with no
        /// message.
        /// </summary>
        public void LoadData(object sender, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            // The Start button is disabled for the whole run so a second click cannot start a
            // second worker; it is re-enabled only on an uncancelled finish.
            try
            {
                if (this.StartButton.InvokeRequired)
                {
                    this.StartButton.Invoke(new MethodInvoker(delegate
                    {
                        this.StartButton.Enabled = false;
                    }));
                }
                else
                {
                    this.StartButton.Enabled = false;
                }
                // The enumerator is stepped by hand so the abort flag can end the loop before the
                // next folder is taken.
                using (List<clsFolderList>.Enumerator enumerator = this.FolderList.GetEnumerator())
                {
                    while (this.abortprogress == 0 && enumerator.MoveNext())
                    {
                        clsFolderList fol = enumerator.Current;
                        // Unchecked folders are skipped, and no output directory is created for
                        // them.
                        if (fol.TreeNode.Checked)
                        {
                            // The first entry's path is stripped from each folder's path. For
                            // example, a root "C:\Mail" and a node "C:\Mail\Inbox" give "\Inbox",
                            // so output goes to outputFolder + "\Inbox", and the first folder
                            // itself maps to outputFolder.
                            string strmain = this.FolderList[0].TreeNode.FullPath;
                            string fullPath = fol.TreeNode.FullPath;
                            string Item_Path = fullPath.Replace(strmain, "");
                            string outputDirectory = this.outputFolder + Item_Path;
                            // The output directory is created before the source is read, so a
                            // checked folder with no .eml files still yields an empty directory.
                            Directory.CreateDirectory(outputDirectory);
                            try
                            {
                                // The node's FullPath is opened as a real directory, so the tree's
                                // path separator and node texts must form a valid file system
                                // path.
                                DirectoryInfo directoryInfo = new DirectoryInfo(fol.TreeNode.FullPath);
                                if (directoryInfo.GetFiles().Count() > 0)
                                {
                                    int countfile = directoryInfo.GetFiles().Count();
                                    if (this.Count_text.InvokeRequired)
                                    {
                                        this.Count_text.Invoke(new MethodInvoker(delegate
                                        {
                                            // The bar's maximum counts every file in the folder,
                                            // while its value counts only .eml files, so a folder
                                            // with other files never fills the bar.
                                            this.progressBar1.Maximum = countfile;
                                            this.Count_text.Text = "Extracting : " + fol.TreeNode.FullPath + " .....";
                                        }));
                                    }
                                    else
                                    {
                                        this.progressBar1.Maximum = countfile;
                                        this.Count_text.Text = "Extracting : " + fol.TreeNode.FullPath + " .....";
                                    }
                                    if (countfile > 0)
                                    {
                                        // Counts the .eml files processed in this folder only and
                                        // restarts at zero for each folder.
                                        int counti = 0;
                                        FileInfo[] files = directoryInfo.GetFiles();
                                        foreach (FileInfo fileInfo in files)
                                        {
                                            // Cancel takes effect between files; the file being
                                            // converted is finished first.
                                            if (this.abortprogress == 1)
                                            {
                                                break;
                                            }
                                            string extension = fileInfo.Extension;
                                            string msgPath = outputDirectory;
                                            // The comparison ignores case, so ".EML" files are
                                            // converted too.
                                            if (string.Equals(extension, ".eml", StringComparison.OrdinalIgnoreCase))
                                            {
                                                counti += 1;
                                                // Outside "Full" mode the 31st .eml file ends this
                                                // folder, so at most 30 are converted per folder
                                                // before the loop moves on.
                                                if (this.SoftwareAs != "Full" && counti > 30)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    // The target keeps the source file name with its
                                                    // extension swapped: "note.eml" becomes
                                                    // outputDirectory\note.msg.
                                                    msgPath = msgPath + "\\" + fileInfo.Name;
                                                    msgPath = Path.ChangeExtension(msgPath, ".msg");
                                                    // The whole file is parsed into a LumiSoft MIME
                                                    // tree; a parse failure falls to the per-file catch
                                                    // and the file is skipped without any progress
                                                    // update.
                                                    Mime mime = Mime.Parse(fileInfo.FullName);
                                                    MimeEntity[] mimeEntities = mime.MimeEntities;
                                                    MapiMessage mapiMessage = new MapiMessage();
                                                    string subject = "";
                                                    // When the parsed message has no entities, an empty
                                                    // MapiMessage is still saved, with no headers,
                                                    // attachments or body.
                                                    if (mimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // A failure while copying headers leaves subject as
                                                            // "" and may leave the read flag unset, but
                                                            // attachments and body are still copied.
                                                            this.GetMessageHeader(mime, mapiMessage);
                                                            subject = mime.MainEntity.Subject;
                                                            mapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        // Only attachments that carry a Content-Disposition
                                                        // file name are copied; unnamed parts are dropped.
                                                        int attachmentCount = mime.Attachments.Length;
                                                        for (int k = 0; k < attachmentCount; k++)
                                                        {
                                                            if (mime.Attachments[k].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    // The decoded data is tried first, and the raw
                                                                    // encoded data is used only if adding the decoded
                                                                    // form throws.
                                                                    mapiMessage.Attachments.Add(mime.Attachments[k].ContentDisposition_FileName, mime.Attachments[k].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        mapiMessage.Attachments.Add(mime.Attachments[k].ContentDisposition_FileName, mime.Attachments[k].DataEncoded);
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        try
                                                        {
                                                            // HTML is preferred over plain text, and the text
                                                            // body is used only when no HTML body exists.
                                                            if (mime.BodyHtml != null)
                                                            {
                                                                mapiMessage.SetBodyContent(mime.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (mime.BodyText != null)
                                                            {
                                                                // Text that contains "</html>" is stored with the
                                                                // Html content type rather than PlainText.
                                                                if (mime.BodyText.Contains("</html>"))
                                                                {
                                                                    mapiMessage.SetBodyContent(mime.BodyText, BodyContentType.Html);
                                                                }
                                                                else
                                                                {
                                                                    mapiMessage.SetBodyContent(mime.BodyText, BodyContentType.PlainText);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Fallback when neither body is available: each
                                                                // entity that has data is decoded as text and set as
                                                                // the body in turn, so the last such entity is the
                                                                // one that remains.
                                                                int entityCount = mime.MimeEntities.Length;
                                                                if (entityCount > 0)
                                                                {
                                                                    for (int l = 0; l < entityCount; l++)
                                                                    {
                                                                        MimeEntity mimeEntity = mime.MimeEntities[l];

                                                                        if (mimeEntity.Data != null)
                                                                        {
                                                                            mapiMessage.SetBodyContent(ReadBytesAsString(mimeEntity.Data), BodyContentType.PlainText);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    // Saved as a Unicode .msg file; an exception here
                                                    // skips the progress update for this file.
                                                    mapiMessage.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                                    if (this.label1.InvokeRequired)
                                                    {
                                                        this.label1.Invoke(new MethodInvoker(delegate
                                                        {
                                                            // The bar shows the running count of .eml files
                                                            // handled in this folder, which cannot exceed the
                                                            // folder's file count set as its maximum.
                                                            this.progressBar1.Value = counti;
                                                            this.label1.Text = "Exporting Items : " + counti + "  --  " + subject + " .....";
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        this.progressBar1.Value = counti;
                                                        this.label1.Text = "Exporting Items : " + counti + "  --  " + subject + " .....";
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Re-enables Start and reports completion even when individual files failed, unless
                // the conversion was cancelled.
                if (this.abortprogress == 0 && this.StartButton.InvokeRequired)
                {
                    // The completion message is raised through Invoke, so it is shown on the UI
                    // thread.
                    this.StartButton.Invoke(new MethodInvoker(delegate
                    {
                        this.StartButton.Enabled = true;
                        MessageBox.Show("Completed successfully!", "Converter");
                    }));
                }
                else if (this.abortprogress == 0)
                {
                    this.StartButton.Enabled = true;
                    MessageBox.Show("Completed successfully!", "Converter");
                }
                // Runs after a cancelled run as well; any failure in disposing the store is
                // swallowed inside ReleaseStore.
                this.ReleaseStore();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decodes bytes as text with StreamReader's default behaviour: a byte order mark is
        /// honoured, and UTF-8 is used otherwise.
        /// </summary>
        private static string ReadBytesAsString(byte[] data)
        {
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Copies sender, recipients, subject and dates from every MIME entity into the MAPI
        /// message. Later entities overwrite earlier ones for single-valued fields, and their
        /// addresses are appended to the recipient list.
        /// </summary>
        public void GetMessageHeader(Mime mime, MapiMessage msg)
        {
            MimeEntity[] mimeEntities = mime.MimeEntities;
            if (mimeEntities != null)
            {
                // Every entity is scanned, not just the main one, so headers repeated in nested
                // entities add the same recipients again.
                int entityCount = mimeEntities.Length;
                for (int i = 0; i < entityCount; i++)
                {
                    // Each sender address overwrites the previous one, so the last mailbox of the
                    // last entity with a From header becomes the sender.
                    if (mimeEntities[i].From != null)
                    {
                        try
                        {
                            AddressList from = mimeEntities[i].From;
                            for (int j = 0; j < from.Count; j++)
                            {
                                if (from[j] != null)
                                {
                                    try
                                    {
                                        // An address that is not a single mailbox fails this cast,
                                        // and only that address is skipped by the inner catch.
                                        MailboxAddress mailboxAddress = (MailboxAddress)from[j];
                                        if (mailboxAddress != null)
                                        {
                                            // A non-empty display name is used as the sender name;
                                            // otherwise the e-mail address is used for both name
                                            // and address.
                                            if (mailboxAddress.DisplayName != "")
                                            {
                                                msg.SenderName = mailboxAddress.DisplayName;
                                            }
                                            else
                                            {
                                                msg.SenderName = mailboxAddress.EmailAddress;
                                            }
                                            msg.SenderEmailAddress = mailboxAddress.EmailAddress;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Cc, Bcc and To are added in that order; each address failure is caught on
                    // its own, so one bad entry does not drop the rest.
                    if (mimeEntities[i].Cc != null)
                    {
                        try
                        {
                            AddressList cc = mimeEntities[i].Cc;
                            for (int k = 0; k < cc.Count; k++)
                            {
                                if (cc[k] != null)
                                {
                                    try
                                    {
                                        MailboxAddress ccAddress = (MailboxAddress)cc[k];
                                        if (ccAddress != null)
                                        {
                                            msg.Recipients.Add(ccAddress.EmailAddress, ccAddress.DisplayName, MapiRecipientType.MAPI_CC);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (mimeEntities[i].Bcc != null)
                    {
                        try
                        {
                            AddressList bcc = mimeEntities[i].Bcc;
                            for (int l = 0; l < bcc.Count; l++)
                            {
                                if (bcc[l] != null)
                                {
                                    try
                                    {
                                        MailboxAddress bccAddress = (MailboxAddress)bcc[l];
                                        if (bccAddress != null)
                                        {
                                            msg.Recipients.Add(bccAddress.EmailAddress, bccAddress.DisplayName, MapiRecipientType.MAPI_BCC);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (mimeEntities[i].To != null)
                    {
                        try
                        {
                            AddressList to = mimeEntities[i].To;
                            for (int m = 0; m < to.Count; m++)
                            {
                                if (to[m] != null)
                                {
                                    try
                                    {
                                        MailboxAddress toAddress = (MailboxAddress)to[m];
                                        if (toAddress != null)
                                        {
                                            msg.Recipients.Add(toAddress.EmailAddress, toAddress.DisplayName, MapiRecipientType.MAPI_TO);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The subject is taken from the last entity that has one.
                    if (mimeEntities[i].Subject != null)
                    {
                        msg.Subject = mimeEntities[i].Subject;
                    }
                }
                // Both timestamps come from the main entity's Date header, and they are set only
                // when the entity list is non-null.
                msg.DeliveryTime = mime.MainEntity.Date;
                msg.ClientSubmitTime = mime.MainEntity.Date;
            }
        }

        /// <summary>
        /// Removes every '&lt;' and '&gt;' character, not just a surrounding pair: "&lt;abc&gt;"
        /// becomes "abc", and "a&lt;b&gt;c" becomes "abc".
        /// </summary>
        private string FindBetween(string text)
        {
            text = text.Replace("<", "");
            return text.Replace(">", string.Empty);
        }

        /// <summary>
        /// Creates or truncates the file and writes the whole array; any exception, including a
        /// null array, is printed to the console and reported as false.
        /// </summary>
        public bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                FileStream fileStream = new FileStream(_FileName, FileMode.Create, FileAccess.Write);
                fileStream.Write(_ByteArray, 0, _ByteArray.Length);
                fileStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught in process: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Walks the store from its root along the path's segments, reusing an existing child whose
        /// display name matches exactly and adding a plain subfolder otherwise. It then returns the
        /// full path of the last folder reached, so "Inbox\Work" yields root, Inbox, Work.
        /// </summary>
        public string initFolder(string FolderPath)
        {
            try
            {
                // Segments are split on the platform separator, so a leading separator produces an
                // empty first segment that is looked up or added like any other name.
                string[] segments = FolderPath.Split(new char[] { Path.DirectorySeparatorChar });
                FolderInfo folderInfo = this.normalpststore.RootFolder;
                for (int i = 0; i < segments.Length; i++)
                {
                    string fname = segments[i];
                    if (this.normalpststore != null)
                    {
                        try
                        {
                            bool found = false;
                            // The loop does not stop at the first match, so if two children share
                            // a display name the later one is used; the comparison is
                            // case-sensitive.
                            foreach (FolderInfo subFolder in folderInfo.EnumerateFolders())
                            {
                                if (subFolder.DisplayName == fname)
                                {
                                    found = true;
                                    folderInfo = subFolder;
                                }
                            }
                            if (!found)
                            {
                                folderInfo = folderInfo.AddSubFolder(fname);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Stored only when the whole walk succeeds; if the store access throws first, the
                // value from the previous call is used for the return.
                this.reportfolder = folderInfo;
            }
            catch
            {
            }
            return this.reportfolder.RetrieveFullPath();
        }

        /// <summary>
        /// Opens the store file at the given path, creating a Unicode-format store if none exists.
        /// When a store name is given, it renames the store and adds the standard folders.
        /// </summary>
        public void CreatePST(string Path, string PSTStoreName)
        {
            if (!System.IO.File.Exists(Path))
            {
                this.normalpststore = PersonalStorage.Create(Path, FileFormatVersion.Unicode);
            }
            else
            {
                this.normalpststore = PersonalStorage.FromFile(Path, true);
            }
            // An empty name leaves both the display name and the folder set unchanged.
            if (PSTStoreName != "")
            {
                this.normalpststore.Store.ChangeDisplayName(PSTStoreName);
                // All seven folders share one try, so the first folder that fails to be created
                // also prevents every folder listed after it.
                try
                {
                    this.normalpststore.CreatePredefinedFolder("Calendar", StandardIpmFolder.Appointments);
                    this.normalpststore.CreatePredefinedFolder("Contacts", StandardIpmFolder.Contacts);
                    this.normalpststore.CreatePredefinedFolder("Journal", StandardIpmFolder.Journal);
                    this.normalpststore.CreatePredefinedFolder("Sent Items", StandardIpmFolder.SentItems);
                    this.normalpststore.CreatePredefinedFolder("Outbox", StandardIpmFolder.Outbox);
                    this.normalpststore.CreatePredefinedFolder("Drafts", StandardIpmFolder.Drafts);
                    this.normalpststore.CreatePredefinedFolder("Inbox", StandardIpmFolder.Inbox);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes the store opened by CreatePST; if none was opened, the resulting exception is
        /// swallowed along with any other.
        /// </summary>
        public void ReleaseStore()
        {
            try
            {
                this.normalpststore.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds or creates each segment of the path in the store and returns the full path of the
        /// final folder. The incoming container class string is first normalised through a fixed
        /// mapping.
        /// </summary>
        public string AddFolder(string folderPath, string FolderType)
        {
            string[] segments = folderPath.Split(new char[] { Path.DirectorySeparatorChar });
            // Mapping applied to the type passed in, for example "IPF.Note.Internet" becomes
            // "IPF.Note" and "IPF.Note.SMIME" becomes "Announcements"; unlisted values pass
            // through unchanged.
            if (FolderType == "IPF.Appointment" || FolderType == "IPF.Note.Internet")
            {
                FolderType = "IPF.Note";
            }
            else if (FolderType == "IPF.Contact" || FolderType == "IPF.Note.Contact")
            {
                FolderType = "IPF.Contact";
            }
            else if (FolderType == "IPF.Contact.MOC.ContactsSync" || FolderType == "IPF.Note.Microsoft.Journal")
            {
                FolderType = "IPF.Journal";
            }
            else if (FolderType == "IPF.Note.SMIME" || FolderType == "IPF.Note.SMIME.MultipartSigned")
            {
                FolderType = "Announcements";
            }
            else if (FolderType == "IPF.Appointment.Overdue" || FolderType == "IPF.Note.Microsoft.Approval.Request")
            {
                FolderType = "ApprovalRequest";
            }
            // The store must already be open through CreatePST; with no store, reading RootFolder
            // throws out of this method, since it sits outside the try.
            FolderInfo folderInfo = this.normalpststore.RootFolder;
            for (int i = 0; i < segments.Length; i++)
            {
                string fname = segments[i];
                if (this.normalpststore != null)
                {
                    try
                    {
                        bool found = false;
                        // Case-sensitive exact match on display name; with duplicate names, the
                        // last matching child is the one descended into.
                        foreach (FolderInfo subFolder in folderInfo.EnumerateFolders())
                        {
                            if (subFolder.DisplayName == fname)
                            {
                                found = true;
                                folderInfo = subFolder;
                            }
                        }
                        if (!found)
                        {
                            // The type is chosen from the first segment that has to be created and
                            // is then kept. For example, with an empty type and a new
                            // "Calendar\Meetings", both folders are created as "IPF.Appointment".
                            if (FolderType == "")
                            {
                                if (fname == "Inbox")
                                {
                                    FolderType = "IPF.Note";
                                }
                                else if (fname == "Deleted Items")
                                {
                                    FolderType = "Announcements";
                                }
                                else if (fname == "Calendar")
                                {
                                    FolderType = "IPF.Appointment";
                                }
                                else if (fname == "Contacts")
                                {
                                    FolderType = "IPF.Contact";
                                }
                                else if (fname == "Announcements")
                                {
                                    FolderType = "Announcements";
                                }
                                else if (fname == "Sent Items")
                                {
                                    FolderType = "ApprovalRequest";
                                }
                                else
                                {
                                    FolderType = "IPF.Note";
                                }
                            }
                            // A failure while adding leaves folderInfo at the last good level, and
                            // the following segments are then searched or added under that level.
                            folderInfo = folderInfo.AddSubFolder(fname, FolderType);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Returns the path of the folder that was found or created.
            return folderInfo.RetrieveFullPath();
        }

        /// <summary>
        /// Builds a multipart/mixed MIME file from plain strings and writes it to FileName,
        /// returning FileName whether or not the write succeeded. Each address field is a
        /// ';'-separated list of "address,display name" entries.
        /// </summary>
        private string CreateMessage(string FileName, string strExtra, string strMessage, string Encodetype, string strAttachment, string From, string To, string Cc, string Bcc, string DateTime, string Subject)
        {
            string result = "";
            try
            {
                // A new LumiSoft message whose main entity receives all headers and child parts.
                Mime mime = new Mime();
                MimeEntity mainEntity = mime.MainEntity;
                // The To list is always created, while From, Cc and Bcc lists are created only
                // when their strings are non-empty.
                mainEntity.To = new AddressList();
                // A null To throws here, which the outer catch turns into a return with no file
                // written.
                To = To.Trim();
                if (To != "")
                {
                    try
                    {
                        // For example, "addr1,\"Sales\";addr2" gives one mailbox with display name
                        // Sales and one bare mailbox; quotes are stripped from the name, and parts
                        // after the second are ignored.
                        string[] entries = Regex.Split(To, ";");
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] parts = Regex.Split(entry, ",");
                                string emailAddress = "";
                                string displayName = "";
                                int partCount = parts.Length;
                                if (partCount == 1)
                                {
                                    mainEntity.To.Add(new MailboxAddress(entry));
                                }
                                else
                                {
                                    if (partCount > 1)
                                    {
                                        emailAddress = parts[0];
                                        displayName = parts[1];
                                        displayName = displayName.Replace("\"", "");
                                    }
                                    // When the name repeats the address, only the address is
                                    // stored, so no redundant display name is written.
                                    if (emailAddress == displayName)
                                    {
                                        mainEntity.To.Add(new MailboxAddress(emailAddress));
                                    }
                                    else
                                    {
                                        mainEntity.To.Add(new MailboxAddress(emailAddress, displayName));
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // The same ';' and ',' parsing as To; an exception stops the remaining entries of
                // this field only.
                if (From != "")
                {
                    try
                    {
                        // The empty check happens before Trim, so a whitespace-only value yields
                        // an empty list after its single blank entry is skipped.
                        mainEntity.From = new AddressList();
                        From = From.Trim();
                        string[] entries = Regex.Split(From, ";");
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] parts = Regex.Split(entry, ",");
                                int partCount = parts.Length;
                                if (partCount == 1)
                                {
                                    mainEntity.From.Add(new MailboxAddress(entry));
                                }
                                else
                                {
                                    string emailAddress = "";
                                    string displayName = "";
                                    if (partCount > 1)
                                    {
                                        emailAddress = parts[0];
                                        displayName = parts[1];
                                        displayName = displayName.Replace("\"", "");
                                    }
                                    if (emailAddress == displayName)
                                    {
                                        mainEntity.From.Add(new MailboxAddress(emailAddress));
                                    }
                                    else
                                    {
                                        mainEntity.From.Add(new MailboxAddress(emailAddress, displayName));
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (Cc != "")
                {
                    try
                    {
                        mainEntity.Cc = new AddressList();
                        Cc = Cc.Trim();
                        string[] entries = Regex.Split(Cc, ";");
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] parts = Regex.Split(entry, ",");
                                int partCount = parts.Length;
                                if (partCount == 1)
                                {
                                    mainEntity.Cc.Add(new MailboxAddress(entry));
                                }
                                else
                                {
                                    string emailAddress = "";
                                    string displayName = "";
                                    if (partCount > 1)
                                    {
                                        emailAddress = parts[0];
                                        displayName = parts[1];
                                        displayName = displayName.Replace("\"", "");
                                    }
                                    if (emailAddress == displayName)
                                    {
                                        mainEntity.Cc.Add(new MailboxAddress(emailAddress));
                                    }
                                    else
                                    {
                                        mainEntity.Cc.Add(new MailboxAddress(emailAddress, displayName));
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (Bcc != "")
                {
                    try
                    {
                        mainEntity.Bcc = new AddressList();
                        Bcc = Bcc.Trim();
                        string[] entries = Regex.Split(Bcc, ";");
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] parts = Regex.Split(entry, ",");
                                int partCount = parts.Length;
                                if (partCount == 1)
                                {
                                    mainEntity.Bcc.Add(new MailboxAddress(entry));
                                }
                                else
                                {
                                    string emailAddress = "";
                                    string displayName = "";
                                    if (partCount > 1)
                                    {
                                        emailAddress = parts[0];
                                        displayName = parts[1];
                                        displayName = displayName.Replace("\"", "");
                                    }
                                    if (emailAddress == displayName)
                                    {
                                        mainEntity.Bcc.Add(new MailboxAddress(emailAddress));
                                    }
                                    else
                                    {
                                        mainEntity.Bcc.Add(new MailboxAddress(emailAddress, displayName));
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // The date string is parsed with the current culture; an unparsable value leaves
                // the Date header unset without failing the message.
                if (DateTime != null && DateTime != "")
                {
                    try
                    {
                        mainEntity.Date = System.DateTime.Parse(DateTime);
                    }
                    catch
                    {
                    }
                }
                // An empty subject is still written; only null is skipped.
                if (Subject != null)
                {
                    mainEntity.Subject = Subject;
                }
                try
                {
                    mainEntity.ContentType = MediaType_enum.Multipart_mixed;
                    if (strAttachment != "")
                    {
                        // Attachment paths are separated by the two-character sequence "|,", since
                        // '|' is escaped in the pattern; each file is read from disk into a base64
                        // octet-stream part that keeps its file name.
                        string[] attachmentPaths = Regex.Split(strAttachment, "\\|,");
                        foreach (string attachmentPath in attachmentPaths)
                        {
                            if (attachmentPath != "")
                            {
                                // Holds the most recent attachment's file name; the method's
                                // return value is FileName, not this variable.
                                result = Path.GetFileName(attachmentPath);
                                MimeEntity mimeEntity = mainEntity.ChildEntities.Add();
                                mimeEntity.ContentType = MediaType_enum.Application_octet_stream;
                                mimeEntity.ContentDisposition = ContentDisposition_enum.Attachment;
                                mimeEntity.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;
                                mimeEntity.ContentDisposition_FileName = result;
                                mimeEntity.DataFromFile(attachmentPath);
                            }
                        }
                    }
                }
                catch
                {
                }
                try
                {
                    // The body part is added after the attachments, so it is the last child
                    // entity.
                    MimeEntity bodyEntity = mainEntity.ChildEntities.Add();
                    // Only the exact strings "Text" and "HTML" select a body type; any other value
                    // leaves an empty child part with no content type set here.
                    if (Encodetype == "Text")
                    {
                        bodyEntity.ContentType = MediaType_enum.Text_plain;
                        bodyEntity.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable;
                        bodyEntity.ContentDisposition = ContentDisposition_enum.Inline;
                        bodyEntity.DataText = strMessage;
                    }
                    else if (Encodetype == "HTML")
                    {
                        bodyEntity.ContentType = MediaType_enum.Text_html;
                        bodyEntity.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable;
                        bodyEntity.ContentDisposition = ContentDisposition_enum.Inline;
                        bodyEntity.DataText = strMessage;
                    }
                }
                catch
                {
                }
                // Writes the assembled message to FileName; a failure is swallowed and FileName is
                // still returned.
                mime.ToFile(FileName);
            }
            catch
            {
            }
            return FileName;
        }

        /// <summary>
        /// Reads characters one at a time and drops NUL characters.
        /// </summary>
        private static string ReadTextWithoutNulls(string filePath)
        {
            // Builds the result one character at a time by string concatenation, so the cost grows
            // with the square of the file length.
            string result = "";
            // The given UTF-8 encoding is overridden when the file starts with a byte order mark
            // for another encoding.
            StreamReader streamReader = new StreamReader(filePath, Encoding.UTF8, true);
            while (!streamReader.EndOfStream)
            {
                char c = (char)streamReader.Read();
                // Only U+0000 is dropped; every other character, including other control
                // characters, is kept.
                if (Convert.ToInt32(c) != 0)
                {
                    result += c;
                }
            }
            streamReader.Close();
            streamReader.Dispose();
            return result;
        }

        /// <summary>
        /// Turns HTML into rough plain text by deleting the head, script and style blocks,
        /// replacing chosen tags with carriage returns or tabs, and removing all remaining tags. A
        /// null source throws on the first Replace.
        /// </summary>
        public static string ConvertHtmlToText(string source)
        {
            // Line breaks and tabs are removed first, so every break in the output comes from a
            // tag. It also lets ".*?" span content that was originally on several lines, which it
            // could not do otherwise without Singleline.
            string text = source.Replace("\r", "");
            text = text.Replace("\n", "");
            text = text.Replace("\t", string.Empty);
            text = Regex.Replace(text, "<head.*?</head>", "");
            text = Regex.Replace(text, "<script.*?</script>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<style.*?</style>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<td.*?>", string.Empty, RegexOptions.IgnoreCase);
            // For example, "<p>Hi<br>there</p>" becomes "<p>Hi\rthere</p>", then "Hi\rthere</p>",
            // and after the "</p>" rule "Hi\rthere\r".
            text = Regex.Replace(text, "<br.*?>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<li.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<p.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<div.*?>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<tr.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<hr.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<pre.*?>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h1.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h2.*?>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h3.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h4.*?>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h5.*?>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<h6.*?>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</p>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</div>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</td>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</tr>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</li>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h1>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h2>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h3>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h4>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h5>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h6>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</td>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</tr>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<table.*?>", "\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</table>", "\r\r", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<ul.*?>", "\r", RegexOptions.IgnoreCase);
            // Tag-specific replacements must stay before this catch-all. After it runs, no tags
            // remain for other patterns to match.
            text = Regex.Replace(text, "<.*?>", string.Empty, RegexOptions.IgnoreCase);
            string toRemove = "&#";
            string toSemicolon = "&";
            for (int i = 0; i < text.Length; i++)
            {
                text = text.Replace(toRemove, "");
                text = text.Replace(toSemicolon, ";");
                toRemove += "&";
                toSemicolon += "#";
            }
            return text;
        }

        /// <summary>
        /// Removes runs of punctuation and symbols that touch whitespace on either side, while
        /// leaving symbols inside words. For example, "Hello, world !" becomes "Hello world " and
        /// "it's a-b" is unchanged.
        /// </summary>
        public string RemoveSpecialCharacters(string str)
        {
            // The lookbehind and lookahead keep the whitespace itself, so only the symbol run is
            // removed; symbols at the very start or end of the string that touch no whitespace are
            // kept.
            return Regex.Replace(str, "(?<=\\s)[^\\w\\s]+|[^\\w\\s]+(?=\\s)", "", RegexOptions.Compiled);
        }

        /// <summary>
        /// Decodes base64 and reads the bytes as UTF-8; input that is not valid base64 throws
        /// FormatException to the caller.
        /// </summary>
        private string DecryptBase(string strinpout)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(strinpout));
        }

        /// <summary>
        /// Returns "" for null, otherwise the text of the first element. The argument must be an
        /// object[] with a non-null first element, or a cast, index or null-reference exception is
        /// thrown.
        /// </summary>
        private static string GetString(object result)
        {
            if (result == null)
            {
                return "";
            }
            return ((object[])result)[0].ToString();
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose FullPath equals the
        /// given path exactly (case-sensitive), or null when no node matches.
        /// </summary>
        public TreeNode GetNodeFromPath(TreeNodeCollection nodes, string path)
        {
            TreeNode result = null;
            foreach (TreeNode treeNode in nodes)
            {
                if (treeNode.FullPath == path)
                {
                    return treeNode;
                }
                if (treeNode.Nodes.Count > 0)
                {
                    // The recursive result is checked right away, so a match in an earlier subtree
                    // is returned before later siblings are visited.
                    result = this.GetNodeFromPath(treeNode.Nodes, path);
                }
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows a fresh folder dialog; only OK updates the destination, so cancelling keeps any
        /// earlier choice.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                // Both fields receive the same folder: outputFolder builds output paths, and path
                // enables the Start button.
                this.outputFolder = folderBrowserDialog.SelectedPath;
                this.path = this.outputFolder;
                this.textBox1.Text = this.outputFolder;
            }
        }

        /// <summary>
        /// Builds outputFolder\DestinationStoreName.pst and, only when that file exists, inserts a
        /// timestamp before the extension. The argument is not used in the result.
        /// </summary>
        public string getPSTPath(string SelectedFolder)
        {
            string pstPath = this.outputFolder + "\\" + this.DestinationStoreName + ".pst";
            if (System.IO.File.Exists(pstPath))
            {
                // The current time uses the current culture's format with '/', '\', ':' and spaces
                // removed, so the suffix is mostly digits plus any AM/PM letters; the stamped name
                // is not checked for existence again.
                string timeStamp = DateTime.Now.ToString();
                timeStamp = timeStamp.Replace("/", "");
                timeStamp = timeStamp.Replace("\\", "");
                timeStamp = timeStamp.Replace(":", "");
                timeStamp = timeStamp.Replace(" ", "");
                pstPath = this.outputFolder + "\\" + this.DestinationStoreName + timeStamp + ".pst";
            }
            return pstPath;
        }

        /// <summary>
        /// After confirmation, raises the abort flag that LoadData polls and closes the form;
        /// answering No leaves the conversion running.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show("Do you wish to cancel operations?", "Converter", MessageBoxButtons.YesNo);
            if (dialogResult == DialogResult.Yes)
            {
                // The worker sees this before its next folder or file, ends without the completion
                // message, and still releases the store.
                this.abortprogress = 1;
                try
                {
                    if (this.ThStatus.ThreadState.ToString() == ThreadState.Running.ToString() && this.ThStatus != null)
                    {
                        this.ThStatus.Suspend();
                        this.threadStart = null;
                    }
                }
                catch
                {
                }
                // Closing does not wait for the worker; the cancel flag is what ends its loop.
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every close, and any exception raised while checking the status thread is
        /// swallowed so closing always proceeds.
        /// </summary>
        private void ExportOSTtoPSTData_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (this.ThStatus.ThreadState.ToString() == ThreadState.Running.ToString() && this.ThStatus != null)
                {
                    this.ThStatus.Suspend();
                    this.threadStart = null;
                }
            }
            catch
            {
            }
        }
    }
}
