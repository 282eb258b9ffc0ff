/*
 * Web API result that flattens a Version into four integer parts and two display strings.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class ProductVersionModel : BaseWebApiResultModel
    {
        /// <summary>
        /// Leaves all four parts zero and both display names null.
        /// </summary>
        public ProductVersionModel()
        { }

        /// <summary>
        /// version must not be null, because its first member access would throw.
        /// </summary>
        public ProductVersionModel(Version version)
        {
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build;
            Revision = version.Revision;

            // ToString omits unset components, so new Version(5, 2) yields "5.2" and leaves Build
            // and Revision at -1.
            DisplayName =  version.ToString();
            DisplayNameServicePack = version.Build > 0 ? $"{version.Major}.{version.Minor} SP{version.Build}" : $"{version.Major}.{version.Minor}";
        }

        [DataMember]
        public int Major { get; set; }

        [DataMember]
        public int Minor { get; set; }

        [DataMember]
        public int Build { get; set; }

        [DataMember]
        public int Revision { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string DisplayNameServicePack { get; set; }
    }
}
