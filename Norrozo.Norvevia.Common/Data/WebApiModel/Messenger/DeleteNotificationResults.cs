/*
 * Batch envelope listing one deletion outcome per notification in Results.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class DeleteNotificationResults : BaseWebApiResultsModel<DeleteNotificationResultModel>
    {
    }
}
