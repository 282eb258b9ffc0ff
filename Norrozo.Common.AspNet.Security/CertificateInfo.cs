/*
 * Turns an optional X509Certificate2 into display strings for its subject, issuer, extended key
 * usages, expiry date, thumbprint and friendly name, plus a flag that says whether a certificate
 * was given. The constructor hands the certificate to PopulateData, which first blanks every
 * string and then fills them in from the certificate. GetExtendedKeyUsage supplies the purpose
 * text as a comma-joined list.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Norrozo.Common.AspNet.Security
{
    public class CertificateInfo
    {
        public string IssuedTo { get; private set; }
        public string IssuedBy { get; private set; }
        public string IntendedPurpose { get; private set; }
        public string ExpirationDate { get; private set; }
        public string ThumbPrint { get; private set; }
        public string FriendlyName { get; private set; }
        /// <summary>
        /// False only when the constructor received null, in which case every string property stays
        /// empty.
        /// </summary>
        public bool WasFound { get; private set; }

        public CertificateInfo(
            X509Certificate2 certificate = null)
        {
            PopulateData(certificate);
        }

        private void PopulateData(X509Certificate2 certificate)
        {
            // The reset runs before the null check, so a missing certificate leaves empty strings
            // rather than nulls.
            IssuedTo = string.Empty;
            IssuedBy = string.Empty;
            IntendedPurpose = string.Empty;
            ExpirationDate = string.Empty;
            ThumbPrint = string.Empty;
            FriendlyName = string.Empty;

            if (certificate == null)
            {
                WasFound = false;
                return;
            }

            WasFound = true;

            // Only a leading "CN=" is cut; an empty name or one that starts with another part stays whole.
            if (certificate.SubjectName.Name != null)
                IssuedTo = certificate.SubjectName.Name.StartsWith("CN=") ? certificate.SubjectName.Name.Remove(0, 3) : certificate.SubjectName.Name;

            if (certificate.IssuerName.Name != null)
                IssuedBy = certificate.IssuerName.Name.StartsWith("CN=") ? certificate.IssuerName.Name.Remove(0, 3) : certificate.IssuerName.Name;

            FriendlyName = certificate.FriendlyName;
            IntendedPurpose = GetExtendedKeyUsage(certificate);
            // Uses the current culture's short date pattern, so the text differs between locales.
            ExpirationDate = certificate.NotAfter.ToShortDateString();
            ThumbPrint = certificate.Thumbprint;
        }

        private static string GetExtendedKeyUsage(X509Certificate2 certificate)
        {
            try
            {
                var extensions = new System.Text.StringBuilder();

                foreach (X509Extension itemextension in
                    certificate.Extensions)
                {
                    // Matches the enhanced key usage OID and also requires the typed class, so the
                    // cast below cannot give null.
                    if (itemextension.Oid.Value == "2.5.29.37" &&
                        itemextension is X509EnhancedKeyUsageExtension)
                    {
                        var v = itemextension as
                            X509EnhancedKeyUsageExtension;
                        foreach (System.Security.Cryptography.Oid
                            itemoid in v.EnhancedKeyUsages)
                        {
                            extensions.Append(itemoid.FriendlyName);
                            extensions.Append(",");
                        }
                        // Drops the trailing comma, so usages A and B give "A,B," and then "A,B".
                        extensions.Remove(extensions.Length - 1, 1);
                    }
                }
                return extensions.ToString();
            }
            catch
            {
                // Any exception while reading the extensions yields an empty string instead of a
                // partial list.
                return string.Empty;
            }
        }
    }
}
