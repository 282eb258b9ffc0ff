/*
 * Batch envelope of acknowledgement outcomes, one AcknowledgeEventResultModel per entry in
 * Results.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class AcknowledgeEventResults : BaseWebApiResultsModel<AcknowledgeEventResultModel>
    {
    }
}
