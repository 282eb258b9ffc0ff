/*
 * Batch envelope holding one in-progress outcome per notification in Results.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class SetNotificationInProgressResults : BaseWebApiResultsModel<SetNotificationInProgressResultModel>
    {
    }
}
