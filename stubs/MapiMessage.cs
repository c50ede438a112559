// A stand-in for Aspose.Email's MapiMessage, written for this program from the form's calls.
// Aspose.Email needs a paid licence and is not used. Save hands on to MsgKit, which writes a real
// Outlook .msg file (Unicode).
using System;
using System.IO;
using Aspose.Email.Mail;
using MsgKit;
using MsgKit.Enums;
using OpenMcdf;

namespace Aspose.Email.Mail
{
    public enum SaveOptions
    {
        DefaultMsgUnicode
    }
}

namespace Aspose.Email.Outlook
{
    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 1
    }

    public enum BodyContentType
    {
        PlainText,
        Html
    }

    public class MapiMessage
    {
        private const uint MessageFlagsTag = 0x0E070003;
        private string senderName;
        private string senderEmailAddress;
        private string subject;
        private DateTime deliveryTime;
        private DateTime clientSubmitTime;
        private string bodyText;
        private string bodyHtml;
        private MapiMessageFlags messageFlags;
        private MapiRecipientCollection recipients;
        private MapiAttachmentCollection attachments;

        public MapiMessage()
        {
            this.recipients = new MapiRecipientCollection();
            this.attachments = new MapiAttachmentCollection();
        }

        public string SenderName
        {
            get
            {
                return this.senderName;
            }
            set
            {
                this.senderName = value;
            }
        }

        public string SenderEmailAddress
        {
            get
            {
                return this.senderEmailAddress;
            }
            set
            {
                this.senderEmailAddress = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
            }
        }

        public DateTime DeliveryTime
        {
            get
            {
                return this.deliveryTime;
            }
            set
            {
                this.deliveryTime = value;
            }
        }

        public DateTime ClientSubmitTime
        {
            get
            {
                return this.clientSubmitTime;
            }
            set
            {
                this.clientSubmitTime = value;
            }
        }

        public MapiRecipientCollection Recipients
        {
            get
            {
                return this.recipients;
            }
        }

        public MapiAttachmentCollection Attachments
        {
            get
            {
                return this.attachments;
            }
        }

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            if (contentType == BodyContentType.Html)
            {
                this.bodyHtml = content;
            }
            else
            {
                this.bodyText = content;
            }
        }

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            this.messageFlags = flags;
        }

        /// <summary>
        /// Writes the message as an Outlook .msg file at fileName, over any file there. A time
        /// that was never set is left out, and MsgKit then takes the current time as sent time.
        /// </summary>
        public void Save(string fileName, SaveOptions saveOptions)
        {
            // saveOptions is ignored in this stub, and the file is always the Unicode .msg that
            // MsgKit writes; Aspose picks the output format from the options it is given.
            using (MemoryStream stream = new MemoryStream())
            {
                // Without a SenderEmailAddress this stub writes no sender, so a SenderName set on
                // its own is lost; Aspose keeps the sender name as a property of its own.
                Sender sender = this.senderEmailAddress == null ? null : new Sender(this.senderEmailAddress, this.senderName);
                using (MsgKit.Email email = new MsgKit.Email(sender, this.subject))
                {
                    email.SentOn = this.clientSubmitTime == default(DateTime) ? (DateTime?)null : this.clientSubmitTime;
                    email.ReceivedOn = this.deliveryTime == default(DateTime) ? (DateTime?)null : this.deliveryTime;
                    email.BodyText = this.bodyText;
                    email.BodyHtml = this.bodyHtml;
                    email.Recipients.AddRange(this.recipients.Recipients);
                    email.Attachments.AddRange(this.attachments.Attachments);
                    email.Save(stream);
                }
                if (this.messageFlags != 0)
                {
                    AddMessageFlags(stream, this.messageFlags);
                }
                File.WriteAllBytes(fileName, stream.ToArray());
            }
        }

        /// <summary>
        /// MsgKit writes PR_MESSAGE_FLAGS itself while saving, over any value given before, so the
        /// flags are added to the saved property stream afterwards.
        /// </summary>
        private static void AddMessageFlags(Stream message, MapiMessageFlags flags)
        {
            using (RootStorage root = RootStorage.Open(message, StorageModeFlags.LeaveOpen))
            {
                using (CfbStream properties = root.OpenStream("__properties_version1.0"))
                {
                    byte[] entry = new byte[16];
                    properties.Position = 32;
                    while (properties.Read(entry, 0, entry.Length) == entry.Length)
                    {
                        if (BitConverter.ToUInt32(entry, 0) == MessageFlagsTag)
                        {
                            properties.Position -= 8;
                            properties.Write(BitConverter.GetBytes(BitConverter.ToInt32(entry, 8) | (int)flags), 0, 4);
                            break;
                        }
                    }
                }
            }
        }
    }

    public class MapiRecipientCollection
    {
        private Recipients recipients;

        public MapiRecipientCollection()
        {
            this.recipients = new Recipients();
        }

        internal Recipients Recipients
        {
            get
            {
                return this.recipients;
            }
        }

        public void Add(string emailAddress, string displayName, MapiRecipientType recipientType)
        {
            this.recipients.AddRecipient(emailAddress, displayName, AddressType.Smtp, (RecipientType)recipientType);
        }
    }

    public class MapiAttachmentCollection
    {
        private Attachments attachments;

        public MapiAttachmentCollection()
        {
            this.attachments = new Attachments();
        }

        internal Attachments Attachments
        {
            get
            {
                return this.attachments;
            }
        }

        public void Add(string fileName, byte[] data)
        {
            this.attachments.Add(new MemoryStream(data), fileName);
        }
    }
}
