/*
 * Maps a notification between the web API's NotificationModel and a SQLite row. Convert copies a
 * model into a new row field by field, and ConvertToNotificationModel copies a row back into a new
 * model. Both carry the same eighteen properties, so a property added on one side must be added to
 * the row and to both methods, or it is lost on a round trip through storage.
 */
using System;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using SQLite;

namespace Norrozo.Norvevia.Messenger.Data
{
    /// <summary>
    /// One stored notification: a SQLite row of a NotificationModel.
    /// </summary>
    public class NotificationData
    {
        /// <summary>
        /// The table's key: SQLite-net's InsertAsync fails with a constraint error on a second row
        /// with the same NotificationId, and UpdateAsync and DeleteAsync find the row by it.
        /// </summary>
        [PrimaryKey]
        public Guid NotificationId { get; set; }
        /// <summary>
        /// SQLite-net stores an enum as its integer value unless told otherwise, so reordering
        /// ServerRedundancyRole changes what stored rows read back as.
        /// </summary>
        public ServerRedundancyRole NorveviaServerSource { get; set; }
        public Guid OccurredEventId { get; set; }
        public Guid ReceiverNotificationId { get; set; }
        public DateTime EventOccurredTime { get; set; }
        public Guid AgentId { get; set; }
        public string Itemname { get; set; }
        public string Message { get; set; }
        public bool HasGone { get; set; }
        public DateTime? HasGoneTime { get; set; }
        public bool HasAcknowledged { get; set; }
        public DateTime? HasAcknowledgedTime { get; set; }
        public EventAcknowledgedSource? HasAcknowledgedSource { get; set; }
        public string HasAcknowledgedReceiverName { get; set; }
        public bool InProgress { get; set; }
        public DateTime? InProgressTime { get; set; }
        public string InProgressReceiverName { get; set; }
        public bool IsTestMessage { get; set; }

        /// <summary>
        /// Values are copied as they are, nulls included, with no checks; a null model throws
        /// NullReferenceException on the first read.
        /// </summary>
        public static NotificationData Convert(NotificationModel model)
        {
            return new NotificationData
            {
                NotificationId = model.NotificationId,
                NorveviaServerSource = model.NorveviaServerSource,
                OccurredEventId = model.OccurredEventId,
                ReceiverNotificationId = model.ReceiverNotificationId,
                EventOccurredTime = model.EventOccurredTime,
                AgentId = model.AgentId,
                Itemname = model.Itemname,
                Message = model.Message,
                HasGone = model.HasGone,
                HasGoneTime = model.HasGoneTime,
                HasAcknowledged = model.HasAcknowledged,
                HasAcknowledgedTime = model.HasAcknowledgedTime,
                HasAcknowledgedSource = model.HasAcknowledgedSource,
                HasAcknowledgedReceiverName = model.HasAcknowledgedReceiverName,
                InProgress = model.InProgress,
                InProgressTime = model.InProgressTime,
                InProgressReceiverName = model.InProgressReceiverName,
                IsTestMessage = model.IsTestMessage,
            };
        }

        /// <summary>
        /// Builds a new model on each call and leaves the row unchanged, so editing the result does
        /// not touch storage until it is converted back and updated.
        /// </summary>
        public NotificationModel ConvertToNotificationModel()
        {
            return new NotificationModel
            {
                NotificationId = NotificationId,
                NorveviaServerSource = NorveviaServerSource,
                OccurredEventId = OccurredEventId,
                ReceiverNotificationId = ReceiverNotificationId,
                EventOccurredTime = EventOccurredTime,
                AgentId = AgentId,
                Itemname = Itemname,
                Message = Message,
                HasGone = HasGone,
                HasGoneTime = HasGoneTime,
                HasAcknowledged = HasAcknowledged,
                HasAcknowledgedTime = HasAcknowledgedTime,
                HasAcknowledgedSource = HasAcknowledgedSource,
                HasAcknowledgedReceiverName = HasAcknowledgedReceiverName,
                InProgress = InProgress,
                InProgressTime = InProgressTime,
                InProgressReceiverName = InProgressReceiverName,
                IsTestMessage = IsTestMessage,
            };
        }
    }
}
