using System;
using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Exceptions;
using LormeVexServer.Common.Queries;
using LormeVexServer.Community.DocumentArchive;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.MyPage.Queries;
using LormeVexServer.Community.Licensing;

namespace LormeVexServer.Community.Moblog.Data
{
    /// <summary>
    /// Provides methods for getting, adding, updating and removing moblog and destination filter related
    /// entities.
    /// </summary>
    public class MoblogFactory : FrameworkFactoryBase
    {
        #region Column indexes

        /// <summary>
        /// Column indexes of a message row.
        /// </summary>
        internal class MessageColumn
        {
            internal const int Id = 0;
            internal const int ShortCode = 1;
            internal const int MediaCode = 2;
            internal const int SenderName = 3;
            internal const int SenderMsIsdn = 4;
            internal const int PageId = 5;
            internal const int Presentation = 6;
        }

        /// <summary>
        /// Column indexes shared by every content row.
        /// </summary>
        internal class MmsContentColumn
        {
            internal const int Id = 0;
            internal const int Name = 1;
            internal const int MmsContentType = 2;
        }

        internal class MmsTextContentColumn
        {
            internal const int Text = 3;
        }

        internal class MmsImageContentColumn
        {
            internal const int ImageId = 4;
        }

        internal class MmsSoundContentColumn
        {
            internal const int SoundDocumentId = 5;
        }

        internal class MmsVideoContentColumn
        {
            internal const int VideoDocumentId = 5;
        }

        /// <summary>
        /// Column indexes shared by every destination filter row.
        /// </summary>
        internal class MessageDestinationFilterColumn
        {
            internal const int Id = 0;
            internal const int ShortCode = 1;
            internal const int MediaCode = 2;
            internal const int SiteId = 3;
        }

        /// <summary>
        /// Column indexes of an MMS destination filter row, after the shared ones.
        /// </summary>
        internal class MmsDestinationFilterColumn
        {
            internal const int ImageDestinationType = 4;
            internal const int ImageGalleryId = 5;
            internal const int SoundDestinationType = 6;
            internal const int SoundDocumentArchiveId = 7;
            internal const int VideoDestinationType = 8;
            internal const int VideoDocumentArchiveId = 9;
        }

        #endregion

        #region Filter

        #region Private classes

        private class DestinationFilterData
        {
            /// <summary>
            /// Every field starts as DBNull.Value so that any value not set below is passed to the
            /// stored procedure as SQL NULL rather than as a .NET null.
            /// </summary>
            private readonly object m_id = DBNull.Value;
            private readonly object m_shortCode = DBNull.Value;
            private readonly object m_mediaCode = DBNull.Value;
            private readonly object m_siteId = DBNull.Value;
            private readonly object m_imageDestination = DBNull.Value;
            private readonly object m_imageGalleryId = DBNull.Value;
            private readonly object m_soundDestination = DBNull.Value;
            private readonly object m_soundDocumentArchiveId = DBNull.Value;
            private readonly object m_videoDestination = DBNull.Value;
            private readonly object m_videoDocumentArchiveId = DBNull.Value;

            public DestinationFilterData (IMessageDestinationFilter filter)
            {
                m_id = filter.ID;

                if (filter.ShortCode != null)
                {
                    m_shortCode = filter.ShortCode;
                }

                if (filter.MediaCode != null)
                {
                    m_mediaCode = filter.MediaCode;
                }

                if (filter.Site != null)
                {
                    m_siteId = filter.Site.ID;
                }
                
                // The cast uses "as", so a filter that is not an MmsDestinationFilter gives null
                // here and the next line throws a NullReferenceException before any database call
                // is made.
                MmsDestinationFilter mmsFilter = filter as MmsDestinationFilter;
                
                m_imageDestination = mmsFilter.ImageDestination;
                m_soundDestination = mmsFilter.SoundDestination;
                m_videoDestination = mmsFilter.VideoDestination;

                // A gallery ID is sent only for the Selected destination; for Ignore or MyPage the
                // column stays NULL, even when a gallery object is set on the filter.
                if (mmsFilter.ImageDestination == MmsContentDestination.Selected)
                {
                    m_imageGalleryId = mmsFilter.ImageGallery.ID;
                }

                // The same rule applies to sound: the archive ID is stored only when the
                // destination is Selected.
                if (mmsFilter.SoundDestination == MmsContentDestination.Selected)
                {
                    m_soundDocumentArchiveId = mmsFilter.SoundDocumentArchive.ID;
                }

                // The same rule applies to video: the archive ID is stored only when the
                // destination is Selected.
                if (mmsFilter.VideoDestination == MmsContentDestination.Selected)
                {
                    m_videoDocumentArchiveId = mmsFilter.VideoDocumentArchive.ID;
                }
            }

            /// <summary>
            /// Gets the ID value of the DestinationFilter. Returns DBNull.Value if ID is N/A.
            /// </summary>
            public object ID
            {
                get { return m_id; }
            }

            /// <summary>
            /// The <see cref="IMessageDestinationFilter.ShortCode"/> value. Returns DBNull.Value if N/A.
            /// </summary>
            public object ShortCode
            {
                get { return m_shortCode; }
            }

            /// <summary>
            /// The <see cref="IMessageDestinationFilter.MediaCode"/> value. Returns DBNull.Value if N/A.
            /// </summary>
            public object MediaCode
            {
                get { return m_mediaCode; }
            }

            /// <summary>
            /// The ID value of the <see cref="IMessageDestinationFilter.Site"/>. Returns DBNull.Value if N/A.
            /// </summary>
            public object SiteId
            {
                get { return m_siteId; }
            }

            /// <summary>
            /// The <see cref="MmsDestinationFilter.ImageDestination"/> value. Returns DBNull.Value if N/A.
            /// </summary>
            public object ImageDestination
            {
                get { return m_imageDestination; }
            }

            /// <summary>
            /// The <see cref="MmsDestinationFilter.SoundDestination"/> value. Returns DBNull.Value if N/A.
            /// </summary>
            public object SoundDestination
            {
                get { return m_soundDestination; }
            }

            /// <summary>
            /// The <see cref="MmsDestinationFilter.VideoDestination"/> value. Returns DBNull.Value if N/A.
            /// </summary>
            public object VideoDestination
            {
                get { return m_videoDestination; }
            }

            /// <summary>
            /// The ID value of the <see cref="MmsDestinationFilter.ImageGallery"/>. Returns DBNull.Value if N/A.
            /// </summary>
            public object ImageGalleryId
            {
                get { return m_imageGalleryId; }
            }

            /// <summary>
            /// The ID value of the <see cref="MmsDestinationFilter.SoundDocumentArchive"/>. Returns DBNull.Value if N/A.
            /// </summary>
            public object SoundDocumentArchiveId
            {
                get { return m_soundDocumentArchiveId; }
            }

            /// <summary>
            /// The ID value of the <see cref="MmsDestinationFilter.VideoDocumentArchive"/>. Returns DBNull.Value if N/A.
            /// </summary>
            public object VideoDocumentArchiveId
            {
                get { return m_videoDocumentArchiveId; }
            }
        }
        #endregion

        /// <summary>
        /// Gets <see cref="DestinationFilterCollection"/> containingt all filters configured.
        /// <param name="filterType">Specifies the <see cref="Type"/> of filters to get.</param>
        /// </summary>
        /// <returns>A collection of filters.</returns>
        internal static DestinationFilterCollection GetDestinationFilters(Type filterType)
        {
            // The license is checked before any database work, so an unlicensed call fails without
            // touching the database.
            LicenseProvider.Validate(typeof(MoblogFactory));
            
            DestinationFilterCollection coll = new DestinationFilterCollection();
            // This throws NotSupportedException for any type except MmsDestinationFilter, and it
            // runs outside the try block, so that exception is not wrapped in a
            // FrameworkException.
            DestinationFilterType dfType = DiscoverDestinationFilterType(filterType);

            try
            {
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityMoblogGetMessageDestinationFilters", dfType))
                {
                    while (reader.Read())
                    {
                        coll.Add(ConstructDestinationFilter(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FrameworkException(string.Format("Could not get DestinationFilterCollection for {0}.", dfType.ToString()), ex);
            }

            return coll;
        }

        /// <summary>
        /// Gets the IMessageDestinationFilter with the specified ID. Null if no destination filter
        /// with the ID could be found.
        /// </summary>
        /// <param name="id">ID of filter</param>
        /// <returns>An IMessageDestinationFilter</returns>
        internal static IMessageDestinationFilter GetDestinationFilter(int id)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            IMessageDestinationFilter filter = null;

            try
            {
                // Only the first row is read; when there is no row the method returns null instead
                // of throwing.
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityMoblogGetMessageDestinationFilter", id))
                {
                    if (reader.Read())
                    {
                        filter = ConstructDestinationFilter(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FrameworkException(string.Format("Could not get IMessageDestinationFilter with id {0}.", id), ex); 
            }

            return filter;
        }

        /// <summary>
        /// Adds the specified IMessageDestinationFilter to the framework.
        /// Please note that only one level of parameterized filter is supported,
        /// which means that the concrete type of the specified filter must be known,
        /// if the specified filter is specialized.
        /// </summary>
        /// <param name="filter">The filter to add.</param>
        /// <returns>The added filter.</returns>
        internal static IMessageDestinationFilter AddDestinationFilter(IMessageDestinationFilter filter)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            // A transaction is started only when the caller has none, so this method commits or
            // rolls back only what it began and leaves an outer transaction to its owner.
            bool inTransaction = DatabaseHandler.InTransaction;

            if (!inTransaction)
            {
                DatabaseHandler.BeginTransaction();
            }

            try
            {
                // The filter's ID is not passed to the add procedure; the database assigns the new
                // ID and returns it as a scalar.
                DestinationFilterData jmp = new DestinationFilterData(filter);

                int id = Convert.ToInt32(DatabaseHandler.GetScalar(true, GetMessageDestinationFilterAddProcedureName(filter),
                    jmp.ShortCode, jmp.MediaCode, jmp.SiteId,
                    jmp.ImageDestination, jmp.ImageGalleryId,
                    jmp.SoundDestination, jmp.SoundDocumentArchiveId,
                    jmp.VideoDestination, jmp.VideoDocumentArchiveId));

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }

                // The filter is read back after the commit so the caller gets the stored row,
                // including the new ID, rather than the object passed in.
                return GetDestinationFilter(id);
            }
            catch (Exception ex)
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw new FrameworkException("Could not add IMessageDestinationFilter.", ex);
            }
        }

        /// <summary>
        /// Removes the specified IMessageDestinationFilter from the framework.
        /// </summary>
        /// <param name="filter">The IMessageDestinationFilter to remove.</param>
        internal static void RemoveDestinationFilter(IMessageDestinationFilter filter)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            bool inTransaction = DatabaseHandler.InTransaction;

            // Unlike add and update, no transaction is begun here, yet Commit or Rollback is still
            // called when the caller had none open.
            try
            {
                DatabaseHandler.ExecuteNonQuery(true, 
                    "spLormeVexServerCommunityMoblogRemoveMessageDestinationFilter", filter.ID);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw new FrameworkException(string.Format("Could not remove IMessageDestinationFilter with id {0}.", filter.ID), ex);
            }
        }

        /// <summary>
        /// Updates the values reflected by the specified IMessageDestinationFilter.
        /// If an invalid ID is supplied, an exception will be thrown.  The method and 
        /// procedure will only ensure that the destination filter itself will be part
        /// of a database transaction, which means that if any of the storage procedures
        /// in any type of inheritance fails, the destination filter will not be stored
        /// properly.
        /// </summary>
        /// <param name="filter">The IMessageDestinationFilter to update.</param>
        internal static void UpdateDestinationFilter(IMessageDestinationFilter filter)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            bool inTransaction = DatabaseHandler.InTransaction;

            if (!inTransaction)
            {
                DatabaseHandler.BeginTransaction();
            }

            try
            {
                // The ID is included in the update call, so the row is matched by the ID of the
                // filter passed in.
                DestinationFilterData dfd = new DestinationFilterData(filter);

                DatabaseHandler.ExecuteNonQuery(true,
                    GetMessageDestinationFilterUpdateProcedureName(filter),
                    dfd.ID, dfd.ShortCode, dfd.MediaCode, dfd.SiteId,
                    dfd.ImageDestination, dfd.ImageGalleryId,
                    dfd.SoundDestination, dfd.SoundDocumentArchiveId,
                    dfd.VideoDestination, dfd.VideoDocumentArchiveId);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw new FrameworkException("Could not add IMessageDestinationFilter.", ex);
            }
        }
        #endregion

        #region Messages

        /// <summary>
        /// Returns null when no message has the given ID; a database failure is wrapped in a
        /// FrameworkException that names the ID.
        /// </summary>
        internal static IMessage GetMessage(int id)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));
            IMessage msg = null;

            try
            {
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityMoblogGetMessage", id))
                {
                    if (reader.Read())
                    {
                        msg = ConstructMessage(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FrameworkException(string.Format("Could not get IMessage with id {0}.", id), ex);
            }

            return msg;
        }

        /// <summary>
        /// Gets the recipients of a message. Warning: These are receivers of messages, as in phonenumbers that might be
        /// shown as From, Cc or Bcc in a mail program. NOTE: IMessage is the sender of the message.
        /// </summary>
        /// <param name="messageId">The ID of the message.</param>
        /// <returns>A <see cref="MessageRecipientCollection"/> embodying the receivers of a message.</returns>
        internal static MessageRecipientCollection GetMessageRecipients(int messageId)
        {
            // Returns an empty collection when the message has no recipients; no license check is
            // made here.
            MessageRecipientCollection coll = new MessageRecipientCollection();

            try
            {
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityMoblogGetMessageRecipients", messageId))
                {
                    while (reader.Read())
                    {
                        coll.Add(ConstructRecipient(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FrameworkException(string.Format("Could not get MessageRecipientCollection for message with id {0}.", messageId), ex);
            }

            return coll;
        }

        /// <summary>
        /// Returns an empty collection when the message has no content rows.
        /// </summary>
        internal static MmsContentCollection GetMmsContent(int messageId)
        {
            MmsContentCollection coll = new MmsContentCollection();

            try
            {
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityMoblogGetMmsContent", messageId))
                {
                    while (reader.Read())
                    {
                        coll.Add(ConstructMmsContent(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FrameworkException(string.Format("Could not get MmsContentCollection for message with id {0}.", messageId), ex);
            }

            return coll;
        }

        #region Private classes

        /// <summary>
        /// Holds message values as objects so they can be passed straight to stored procedure
        /// parameters; the presentation stays DBNull when it is null or empty.
        /// </summary>
        private class MessageData
        {
            private readonly object m_id = DBNull.Value;
            private readonly object m_shortCode = DBNull.Value;
            private readonly object m_mediaCode = DBNull.Value;
            private readonly object m_msIsdn = DBNull.Value;
            private readonly object m_operator = DBNull.Value;
            private readonly object m_presentation = DBNull.Value;

            public MessageData(IMessage message)
            {
                m_id = message.ID;
                m_shortCode = message.ShortCode;
                m_mediaCode = message.MediaCode;
                // Sender must not be null, or building this data throws before anything is
                // written.
                m_msIsdn = message.Sender.MsIsdn;
                m_operator = message.Sender.Operator;

                // The cast uses "as", so a message that is not Mms gives null and the next line
                // throws.
                Mms mms = message as Mms;

                if (!string.IsNullOrEmpty(mms.Presentation))
                {
                    m_presentation = mms.Presentation;
                }
            }

            public object ID
            {
                get {return m_id;}
            }

            public object ShortCode
            {
                get { return m_shortCode; }
            }

            public object MediaCode
            {
                get { return m_mediaCode; }
            }

            public object MsIsdn
            {
                get { return m_msIsdn; }
            }

            public object Operator
            {
                get { return m_operator; }
            }

            public object Presentation
            {
                get { return m_presentation; }
            }
        }

        /// <summary>
        /// Holds one content part's values as objects for the procedure parameters, with Order
        /// recording the part's position within its message.
        /// </summary>
        private class MmsContentData
        {
            private readonly object m_id = DBNull.Value;
            private readonly object m_name = DBNull.Value;
            private readonly object m_messageId = DBNull.Value;
            private readonly object m_order = DBNull.Value;

            public MmsContentData(IMmsContent content, int messageId, int order)
            {
                m_id = content.ID;
                m_name = content.Name;
                m_messageId = messageId;
                m_order = order;
            }

            public object ID
            {
                get { return m_id; }
            }

            public object Name
            {
                get { return m_name; }
            }

            public object MessageId
            {
                get { return m_messageId; }
            }

            public object Order
            {
                get { return m_order; }
            }
        }
        #endregion

        internal static IMessage AddMessage(IMessage message, IMessageDestinationFilter filter)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            // No transaction is begun here even though Commit and Rollback are called when the
            // caller had none, so the message row and its content rows are only atomic when the
            // caller opens a transaction.
            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                MessageData data = new MessageData(message);

                // The message row is written first because the content rows need its returned ID.
                int addedId = Convert.ToInt32(DatabaseHandler.GetScalar(true,
                    GetMessageAddProcedureName(message, filter),
                    data.ShortCode, data.MediaCode, data.MsIsdn, data.Operator, data.Presentation));

                if (message is Mms)
                {
                    AddMmsContent(message, filter, addedId);
                }

                // Store ID
                UpdateEntity(message, addedId);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }

                // The message is re-read after the commit so the caller gets the stored version.
                return GetMessage(addedId);
            }
            catch (Exception ex)
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw new FrameworkException("Could not add message.", ex);
            }
        }

        internal static void RemoveMessage(IMessage message)
        {
            LicenseProvider.Validate(typeof(MoblogFactory));

            bool inTransaction = DatabaseHandler.InTransaction;

            try
            {
                // The message row is deleted before its media, so a failure while removing media
                // leaves images or documents whose message row is already gone unless a
                // transaction covers both.
                DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommunityMoblogRemoveMessage", message.ID);

                if (message is Mms)
                {
                    RemoveMessageContent(message);
                }

                RemoveEntity(message);

                if (!inTransaction)
                {
                    DatabaseHandler.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!inTransaction)
                {
                    DatabaseHandler.Rollback();
                }

                throw new FrameworkException(string.Format("Could not remove message with id {0}.", message.ID), ex);
            }
        }

        /// <summary>
        /// Removes the gallery images and archive documents created for the message. Text parts
        /// have no separate store, so they are skipped.
        /// </summary>
        private static void RemoveMessageContent(IMessage message)
        {
            Mms mms = (Mms)message;

            foreach (IMmsContent content in mms.Content)
            {
                if (content is MmsImageContent)
                {
                    ImageGalleryHandler.RemoveImage(((MmsImageContent)content).Image);
                }
                else if (content is MmsSoundContent)
                {
                    DocumentArchiveHandler.RemoveDocument(((MmsSoundContent)content).Sound);
                }
                else if (content is MmsVideoContent)
                {
                    DocumentArchiveHandler.RemoveDocument(((MmsVideoContent)content).Video);
                }
            }
        }
        /// <summary>
        /// Stores each part of the MMS in order. Only one MyPage lookup is done for the whole
        /// message, even when no part is sent to MyPage.
        /// </summary>
        private static void AddMmsContent(IMessage message, IMessageDestinationFilter filter, int addedId)
        {
            MmsDestinationFilter mmsFilter = filter as MmsDestinationFilter;
            Mms mms = message as Mms;

            MyPage.MyPage page = GetMyPageByMsIsdn(mms.Sender.MsIsdn, filter.Site);

            // The order counter is not increased for parts whose destination is Ignore, so it
            // numbers only stored parts. For example, with text, a skipped image, and then a
            // sound, the orders are 0 and 1.
            int order = 0;
            // Holds the text of the last text part. It becomes the description of the next media
            // part and is cleared after that part, so each text captions at most one following
            // item.
            string test = null;

            // Store MMS content
            foreach (IMmsContent content in mms.Content)
            {
                // Exact type comparison is used, so subclasses of these content types match no
                // branch. They are not stored, but they still increase the order.
                if (content.GetType() == typeof(MmsImageContent))
                {
                    if (mmsFilter.ImageDestination == MmsContentDestination.Ignore)
                    {
                        continue;
                    }

                    AddImageContent(addedId, mmsFilter, mms, page, order, content, test);

                    test = null;
                }
                else if (content.GetType() == typeof(MmsSoundContent))
                {
                    if (mmsFilter.SoundDestination == MmsContentDestination.Ignore)
                    {
                        continue;
                    }

                    AddSoundContent(addedId, mmsFilter, mms, page, order, content, test);

                    test = null;
                }
                else if (content.GetType() == typeof(MmsVideoContent))
                {
                    if (mmsFilter.VideoDestination == MmsContentDestination.Ignore)
                    {
                        continue;
                    }

                    AddVideoContent(addedId, mmsFilter, mms, page, order, content, test);

                    test = null;
                }
                else if (content.GetType() == typeof(MmsTextContent))
                {
                    AddTextContent(addedId, order, content);
                    // The text is stored as a content row and also kept as the caption for the
                    // next media part.
                    test = TrimContentDescription(mms, (MmsTextContent)content);
                }

                order++;
            }
        }

        private static void AddTextContent(int addedId, int order, IMmsContent content)
        {
            MmsTextContent textContent = (MmsTextContent)content;

            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommunityMoblogAddMmsTextContent",
                addedId, content.Name, order, textContent.Text);
        }

        private static void AddVideoContent(int addedId, MmsDestinationFilter mmsFilter, Mms mms,
            MyPage.MyPage page, int order, IMmsContent content, string description)
        {
            DocumentArchive.DocumentArchive daParent;

            if (mmsFilter.VideoDestination == MmsContentDestination.Selected)
            {
                daParent = mmsFilter.VideoDocumentArchive;
            }
            else if (mmsFilter.VideoDestination == MmsContentDestination.MyPage)
            {
                // When the destination is MyPage the sender must own a page found by MSISDN;
                // without one the whole message fails.
                if (page == null)
                {
                    throw new FrameworkException(
                        string.Format("Could not find a user with MSISDN {0}. The sender must exist in the system when using MmsContentDestination.MyPage.", mms.Sender.MsIsdn));
                }

                daParent = page.DocumentArchive;
            }
            else
            {
                // The destination Ignore never reaches this point because AddMmsContent skips those
                // parts, so only an unknown destination value throws here.
                throw new ArgumentException("Invalid MmsDestinationFilter.VideoDestination", "mmsFilter");
            }

            MmsVideoContent video = (MmsVideoContent)content;

            video.Video.Parent = daParent;

            // We'll overwrite/set description/caption with presentation from Mms, if exists
            if (!string.IsNullOrEmpty(description))
            {
                video.Video.Description = description;
            }

            // The document is stored first so that its database ID exists before the link row is
            // written.
            video.Video = DocumentArchiveHandler.AddDocument(video.Video);

            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommunityMoblogAddMmsVideoContent",
                addedId, content.Name, order, video.Video.ID);
        }

        private static void AddSoundContent(int addedId, MmsDestinationFilter mmsFilter, Mms mms,
            MyPage.MyPage page, int order, IMmsContent content, string description)
        {
            DocumentArchive.DocumentArchive daParent;

            if (mmsFilter.SoundDestination == MmsContentDestination.Selected)
            {
                daParent = mmsFilter.SoundDocumentArchive;
            }
            else if (mmsFilter.SoundDestination == MmsContentDestination.MyPage)
            {
                if (page == null)
                {
                    throw new FrameworkException(
                        string.Format("Could not find a user with MSISDN {0}. The sender must exist in the system when using MmsContentDestination.MyPage.", mms.Sender.MsIsdn));
                }

                daParent = page.DocumentArchive;
            }
            else
            {
                throw new ArgumentException("Invalid MmsDestinationFilter.SoundDestination", "mmsFilter");
            }

            MmsSoundContent sound = content as MmsSoundContent;

            sound.Sound.Parent = daParent;

            // We'll overwrite/set description/caption with presentation from Mms, if exists
            if (!string.IsNullOrEmpty(description))
            {
                sound.Sound.Description = description;
            }

            // The archive returns the stored document, whose ID is needed for the link row.
            sound.Sound = DocumentArchiveHandler.AddDocument(sound.Sound);

            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommunityMoblogAddMmsSoundContent",
                addedId, content.Name, order, sound.Sound.ID);
        }

        private static void AddImageContent(int addedId, MmsDestinationFilter mmsFilter, Mms mms,
            MyPage.MyPage page, int order, IMmsContent content, string description)
        {
            ImageGallery.ImageGallery igParent;

            if (mmsFilter.ImageDestination == MmsContentDestination.Selected)
            {
                igParent = mmsFilter.ImageGallery;
            }
            else if (mmsFilter.ImageDestination == MmsContentDestination.MyPage)
            {
                if (page == null)
                {
                    throw new FrameworkException(
                        string.Format("Could not find a user with MSISDN {0}. The sender must exist in the system when using MmsContentDestination.MyPage.", mms.Sender.MsIsdn));
                }

                igParent = page.ImageGallery;
            }
            else
            {
                throw new ArgumentException("Invalid MmsDestinationFilter.ImageDestination", "mmsFilter");
            }

            MmsImageContent picture = content as MmsImageContent;

            picture.Image.ImageGallery = igParent;

            // We'll overwrite/set description/caption with presentation from Mms, if exists
            if (!string.IsNullOrEmpty(description))
            {
                picture.Image.Description = description;
            }

            // The gallery returns the stored image, whose ID is needed for the link row.
            picture.Image = ImageGalleryHandler.AddImage(picture.Image);

            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommunityMoblogAddMmsImageContent",
                addedId, content.Name, order, picture.Image.ID);
        }

        private static DestinationFilterType DiscoverDestinationFilterType(Type filterType)
        {
            if (filterType == typeof(MmsDestinationFilter))
            {
                return DestinationFilterType.Mms;
            }

            throw new NotSupportedException("Only MMS type filter is supported");
        }

        private static string GetMessageDestinationFilterAddProcedureName(IMessageDestinationFilter filter)            
        {
            if (filter is MmsDestinationFilter)
            {
                return "spLormeVexServerCommunityMoblogAddMmsDestinationFilter";
            }

            throw new NotSupportedException("Only MMS filter type is supported");
        }

        private static string GetMessageDestinationFilterUpdateProcedureName(IMessageDestinationFilter filter)
        {
            if (filter is MmsDestinationFilter)
            {
                return "spLormeVexServerCommunityMoblogUpdateMmsDestinationFilter";
            }

            throw new NotSupportedException("Only MMS filter type is supported");
        }

        /// <summary>
        /// An Mms message needs an MmsDestinationFilter; any other message type is rejected.
        /// </summary>
        private static string GetMessageAddProcedureName(IMessage message, IMessageDestinationFilter filter)
        {
            if (message is Mms)
            {
                if (filter is MmsDestinationFilter)
                {
                    return "spLormeVexServerCommunityMoblogAddMms";
                }

                throw new ArgumentException("MmsDestinationFilter is required when message is Mms", "filter");
            }

            throw new NotSupportedException("Only MMS message type is supported.");
        }

        /// <summary>
        /// When several pages match the number, the first result is used; when none match, null is
        /// returned.
        /// </summary>
        private static MyPage.MyPage GetMyPageByMsIsdn(string msisdn, ISite site)
        {
            MyPageQuery query = new MyPageQuery();
            query.User = new UserCriterion();
            // Pages are matched on the user attribute that the module names as holding the MSISDN.
            query.User[MoblogModule.Instance.MsIsdnAttributeName] = new StringCriterion() { Value = msisdn };

            MyPageCollection col = MyPageHandler.GetQueryResult(query);

            if (col.Count > 0)
            {
                return col[0];
            }

            return null;
        }

        private static string TrimContentDescription(Mms mms, MmsTextContent tc)
        {
            if (tc.Text != null)
            {
                // Both are upper-cased, so the code matches in any case. For example, with code
                // "PIC", the text "pic hello" becomes " hello" before trimming.
                if (tc.Text.ToUpper().StartsWith(mms.MediaCode.ToUpper()))
                {
                    // An empty char array makes TrimStart remove leading white space. So "PIC
                    // hello" with code "PIC" becomes "hello".
                    return tc.Text.Substring(mms.MediaCode.Length).TrimStart(new char[] {});
                }
                else
                {
                    return tc.Text;
                }
            }

            // A text part with null text gives an empty caption, which the media methods ignore.
            return string.Empty;
        }

        #region Factory methods

        /// <summary>
        /// Construct a new <see cref="IMessageDestinationFilter"/> from the current position in the specified DbDataReader.
        /// </summary>
        /// <param name="reader">The DbDataReader set at the position where the stored procedure set a value that the method
        /// can read from.</param>
        /// <returns>An IMessageDestinationFilter from a data reader.</returns>
        public static IMessageDestinationFilter ConstructDestinationFilter(DbDataReader reader)
        {
            // The actual filter class is chosen by the registered entity provider, not by this
            // factory.
            return (IMessageDestinationFilter)EntityProviderHandler.GetEntityProvider(typeof(IMessageDestinationFilter)).GetEntityInstance(typeof(IMessageDestinationFilter), reader);
        }

        /// <summary>
        /// Constructs a <see cref="IMessage"/> from the current position in the specified DbDataReader.
        /// </summary>
        /// <param name="reader">The DbDataReader set at the position where the stored procedure set a value that the method
        /// can read from.</param>
        /// <returns>An IMessage from a data reader.</returns>
        public static IMessage ConstructMessage(DbDataReader reader)
        {
            return (IMessage)EntityProviderHandler.GetEntityProvider(typeof(IMessage)).GetEntityInstance(typeof(IMessage), reader);
        }

        /// <summary>
        /// Constructs an <see cref="IMmsContent"/> from the current position in the specified DbDataReader.
        /// </summary>
        /// <param name="reader">The DbDataReader set at the position where the stored procedure set a value that the method
        /// can read from.</param>
        /// <returns>An IMmsContent from a data reader.</returns>
        public static IMmsContent ConstructMmsContent(DbDataReader reader)
        {
            return (IMmsContent)EntityProviderHandler.GetEntityProvider(typeof(IMmsContent)).GetEntityInstance(typeof(IMmsContent), reader);
        }

        /// <summary>
        /// Constructs a <see cref="MessageRecipient"/> from the current position in the specified DbDataReader.
        /// </summary>
        /// <param name="reader">The DbDataReader set at the position where the stored procedure set a value that the method
        /// can read from.</param>
        /// <returns>A MessageRecipient from a data reader.</returns>
        public static MessageRecipient ConstructRecipient(DbDataReader reader)
        {
            return (MessageRecipient)EntityProviderHandler.GetEntityProvider(typeof(MessageRecipient)).GetEntityInstance(typeof(MessageRecipient), reader);
        }
        #endregion

        #endregion
    }
}
