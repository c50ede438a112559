// A replacement of LumiSoft.Net's Mime API, written for this program from the form's calls.
// No registry here serves LumiSoft.Net; parsing and writing hand on to MimeKit.
// A group address is flattened: its members stand in the AddressList as mailboxes, and the
// group's own name is dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace LumiSoft.Net.Mime
{
    public enum MediaType_enum
    {
        Text_plain,
        Text_html,
        Multipart_mixed,
        Application_octet_stream
    }

    public enum ContentDisposition_enum
    {
        Inline,
        Attachment
    }

    public enum ContentTransferEncoding_enum
    {
        QuotedPrintable,
        Base64
    }

    public class Mime
    {
        private MimeEntity mainEntity;
        private string bodyHtml;
        private string bodyText;

        public Mime()
        {
            this.mainEntity = new MimeEntity();
        }

        public MimeEntity MainEntity
        {
            get
            {
                return this.mainEntity;
            }
        }

        /// <summary>
        /// The main entity first, then every entity below it, depth first.
        /// </summary>
        public MimeEntity[] MimeEntities
        {
            get
            {
                List<MimeEntity> entities = new List<MimeEntity>();
                this.mainEntity.CollectEntities(entities);
                return entities.ToArray();
            }
        }

        public MimeEntity[] Attachments
        {
            get
            {
                return Array.FindAll(this.MimeEntities, entity => entity.ContentDisposition == ContentDisposition_enum.Attachment);
            }
        }

        public string BodyHtml
        {
            get
            {
                return this.bodyHtml;
            }
        }

        public string BodyText
        {
            get
            {
                return this.bodyText;
            }
        }

        public static Mime Parse(string file)
        {
            MimeMessage message = MimeMessage.Load(file);
            Mime mime = new Mime();
            mime.mainEntity = new MimeEntity(message.Headers, message.Body);
            mime.bodyHtml = message.HtmlBody;
            mime.bodyText = message.TextBody;
            return mime;
        }

        public void ToFile(string file)
        {
            MimeMessage message = new MimeMessage();
            MimeEntity main = this.mainEntity;
            main.From?.CopyTo(message.From);
            main.To?.CopyTo(message.To);
            main.Cc?.CopyTo(message.Cc);
            main.Bcc?.CopyTo(message.Bcc);
            if (main.Subject != null)
            {
                message.Subject = main.Subject;
            }
            if (main.Date != default(DateTime))
            {
                message.Date = new DateTimeOffset(main.Date);
            }
            message.Body = main.ToMimeKit();
            message.WriteTo(file);
        }
    }

    public class MimeEntity
    {
        private AddressList from;
        private AddressList to;
        private AddressList cc;
        private AddressList bcc;
        private string subject;
        private DateTime date;
        private MediaType_enum contentType;
        private ContentDisposition_enum contentDisposition;
        private ContentTransferEncoding_enum contentTransferEncoding;
        private string contentDispositionFileName;
        private byte[] data;
        private byte[] dataEncoded;
        private MimeEntityCollection childEntities;

        public MimeEntity()
        {
            this.childEntities = new MimeEntityCollection();
        }

        internal MimeEntity(HeaderList headers, MimeKit.MimeEntity entity) : this()
        {
            this.from = AddressList.Parse(headers, HeaderId.From);
            this.to = AddressList.Parse(headers, HeaderId.To);
            this.cc = AddressList.Parse(headers, HeaderId.Cc);
            this.bcc = AddressList.Parse(headers, HeaderId.Bcc);
            this.subject = headers[HeaderId.Subject];
            string dateHeader = headers[HeaderId.Date];
            DateTimeOffset parsedDate;
            if (dateHeader != null && DateUtils.TryParse(dateHeader, out parsedDate))
            {
                this.date = parsedDate.LocalDateTime;
            }
            // When the lowered type name matches none of the four members, Enum.TryParse sets the
            // result to Text_plain, the enum's zero member. So in this stub a
            // multipart/alternative or image/png entity becomes Text_plain, whereas LumiSoft's
            // MediaType_enum has members for such types.
            Enum.TryParse(entity.ContentType.MimeType.Replace('/', '_').Replace('-', '_'), true, out this.contentType);
            if (entity.IsAttachment)
            {
                this.contentDisposition = ContentDisposition_enum.Attachment;
            }
            this.contentDispositionFileName = entity.ContentDisposition?.FileName;
            MimePart part = entity as MimePart;
            if (part != null && part.Content != null)
            {
                Enum.TryParse(part.ContentTransferEncoding.ToString(), out this.contentTransferEncoding);
                using (MemoryStream decoded = new MemoryStream())
                {
                    part.Content.DecodeTo(decoded);
                    this.data = decoded.ToArray();
                }
                using (MemoryStream encoded = new MemoryStream())
                {
                    part.Content.WriteTo(encoded);
                    this.dataEncoded = encoded.ToArray();
                }
            }
            MessagePart messagePart = entity as MessagePart;
            if (messagePart != null)
            {
                using (MemoryStream message = new MemoryStream())
                {
                    messagePart.Message.WriteTo(message);
                    this.data = message.ToArray();
                    this.dataEncoded = this.data;
                }
            }
            Multipart multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (MimeKit.MimeEntity child in multipart)
                {
                    this.childEntities.Add(new MimeEntity(child.Headers, child));
                }
            }
        }

        public AddressList From
        {
            get
            {
                return this.from;
            }
            set
            {
                this.from = value;
            }
        }

        public AddressList To
        {
            get
            {
                return this.to;
            }
            set
            {
                this.to = value;
            }
        }

        public AddressList Cc
        {
            get
            {
                return this.cc;
            }
            set
            {
                this.cc = value;
            }
        }

        public AddressList Bcc
        {
            get
            {
                return this.bcc;
            }
            set
            {
                this.bcc = value;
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

        public DateTime Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.date = value;
            }
        }

        public MediaType_enum ContentType
        {
            get
            {
                return this.contentType;
            }
            set
            {
                this.contentType = value;
            }
        }

        public ContentDisposition_enum ContentDisposition
        {
            get
            {
                return this.contentDisposition;
            }
            set
            {
                this.contentDisposition = value;
            }
        }

        public ContentTransferEncoding_enum ContentTransferEncoding
        {
            get
            {
                return this.contentTransferEncoding;
            }
            set
            {
                this.contentTransferEncoding = value;
            }
        }

        public string ContentDisposition_FileName
        {
            get
            {
                return this.contentDispositionFileName;
            }
            set
            {
                this.contentDispositionFileName = value;
            }
        }

        /// <summary>
        /// The decoded body bytes of a leaf entity; null for a multipart.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return this.data;
            }
        }

        public byte[] DataEncoded
        {
            get
            {
                return this.dataEncoded;
            }
        }

        public string DataText
        {
            set
            {
                this.data = Encoding.UTF8.GetBytes(value);
            }
        }

        public MimeEntityCollection ChildEntities
        {
            get
            {
                return this.childEntities;
            }
        }

        public void DataFromFile(string fileName)
        {
            this.data = File.ReadAllBytes(fileName);
        }

        internal void CollectEntities(List<MimeEntity> entities)
        {
            entities.Add(this);
            foreach (MimeEntity child in this.childEntities)
            {
                child.CollectEntities(entities);
            }
        }

        internal MimeKit.MimeEntity ToMimeKit()
        {
            string name = this.contentType.ToString().ToLowerInvariant();
            int split = name.IndexOf('_');
            string mediaType = name.Substring(0, split);
            string mediaSubtype = name.Substring(split + 1).Replace('_', '-');
            if (mediaType == "multipart")
            {
                Multipart multipart = new Multipart(mediaSubtype);
                foreach (MimeEntity child in this.childEntities)
                {
                    multipart.Add(child.ToMimeKit());
                }
                return multipart;
            }
            MimePart part = new MimePart(mediaType, mediaSubtype);
            if (mediaType == "text")
            {
                part.ContentType.Charset = "utf-8";
            }
            part.Content = new MimeContent(new MemoryStream(this.data ?? new byte[0]));
            part.ContentTransferEncoding = this.contentTransferEncoding == ContentTransferEncoding_enum.Base64 ? ContentEncoding.Base64 : ContentEncoding.QuotedPrintable;
            part.ContentDisposition = new MimeKit.ContentDisposition(this.contentDisposition == ContentDisposition_enum.Attachment ? MimeKit.ContentDisposition.Attachment : MimeKit.ContentDisposition.Inline);
            part.ContentDisposition.FileName = this.contentDispositionFileName;
            return part;
        }
    }

    public class MimeEntityCollection : List<MimeEntity>
    {
        public MimeEntity Add()
        {
            MimeEntity entity = new MimeEntity();
            this.Add(entity);
            return entity;
        }
    }

    public class AddressList : List<MailboxAddress>
    {
        internal static AddressList Parse(HeaderList headers, HeaderId header)
        {
            int index = headers.IndexOf(header);
            InternetAddressList parsed;
            if (index < 0 || !InternetAddressList.TryParse(ParserOptions.Default, headers[index].RawValue, out parsed))
            {
                return null;
            }
            AddressList addresses = new AddressList();
            foreach (MimeKit.MailboxAddress mailbox in parsed.Mailboxes)
            {
                addresses.Add(new MailboxAddress(mailbox.Address, mailbox.Name ?? ""));
            }
            return addresses;
        }

        internal void CopyTo(InternetAddressList addresses)
        {
            foreach (MailboxAddress mailbox in this)
            {
                addresses.Add(new MimeKit.MailboxAddress(mailbox.DisplayName, mailbox.EmailAddress));
            }
        }
    }

    public class MailboxAddress
    {
        private string emailAddress;
        private string displayName;

        public MailboxAddress(string emailAddress) : this(emailAddress, "")
        {
        }

        public MailboxAddress(string emailAddress, string displayName)
        {
            this.emailAddress = emailAddress;
            this.displayName = displayName;
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public string EmailAddress
        {
            get
            {
                return this.emailAddress;
            }
        }
    }
}
