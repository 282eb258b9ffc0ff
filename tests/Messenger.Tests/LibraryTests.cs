/*
 * Checks shared helper routines on their own: Base64 encoding of password members across an
 * object, its JSON counterpart, GZip text compression, push notification type labels and reading
 * certificate details. Each test builds its input inline, calls the helper and asserts on the
 * result, so the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Norrozo.Common.AspNet.Security;
using Norrozo.Common.Helper;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Helper;
using Xunit;

namespace Messenger.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Password is a field while the other members are properties. The nested Inner and the
        /// Logins list let the tests see whether encoding reaches fields, nested objects and list
        /// items while leaving Name alone.
        /// </summary>
        public class Account
        {
            public string Password;
            public string Name { get; set; }
            public Account Inner { get; set; }
            public List<Login> Logins { get; set; } = new List<Login>();
        }

        public class Login
        {
            public string Password { get; set; }
        }

        [Fact]
        public void Base64EncodesAndDecodesEveryPasswordOfAnObject()
        {
            var account = new Account
            {
                Password = "field secret", Name = "name",
                Inner = new Account { Password = "inner" },
                Logins = { new Login { Password = "in list" } }
            };

            Base64.Encode(account);
            // Only the top-level value is compared exactly; the nested ones are only checked for
            // having changed, and Decode must then restore all three.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("field secret")), account.Password);
            Assert.NotEqual("inner", account.Inner.Password);
            Assert.NotEqual("in list", account.Logins[0].Password);
            Assert.Equal("name", account.Name);

            Base64.Decode(account);
            Assert.Equal("field secret", account.Password);
            Assert.Equal("inner", account.Inner.Password);
            Assert.Equal("in list", account.Logins[0].Password);
        }

        [Fact]
        public void Base64EncodesPasswordsInJson()
        {
            var account = new Account { Password = "pw", Name = "n", Inner = new Account { Password = "deep" } };
            var json = Base64.Json.EncodeObject2Json(account);
            // The quoted plain values must be absent from the JSON text, while decoding it back
            // must restore them and keep the unencoded Name.
            Assert.DoesNotContain("\"pw\"", json);
            Assert.DoesNotContain("\"deep\"", json);

            var back = Base64.Json.DecodeJson2Object<Account>(json);
            Assert.Equal("pw", back.Password);
            Assert.Equal("deep", back.Inner.Password);
            Assert.Equal("n", back.Name);
        }

        [Fact]
        public void GZipRoundTripsTextAndRejectsBadInput()
        {
            var text = "{\"model\":\"Grüße ✓\"}";
            Assert.Equal(text, CompressionHelper.GZipDecompress(CompressionHelper.GZipCompress(text)));
            // Input that isn't Base64 fails with FormatException, while valid Base64 of four bytes
            // that aren't GZip data only has to throw some exception.
            Assert.Throws<FormatException>(() => CompressionHelper.GZipDecompress("not base64!"));
            Assert.ThrowsAny<Exception>(() => CompressionHelper.GZipDecompress(Convert.ToBase64String(new byte[] { 1, 2, 3, 4 })));
        }

        [Fact]
        public void PushNotificationTypeLabels()
        {
            Assert.Equal("10_Occurred", PushNotificationTypeHelper.ToString(PushNotificationType.Occurred));
            Assert.Equal("20_Gone", PushNotificationTypeHelper.ToString(PushNotificationType.Gone));
            Assert.Equal("30_Acknowledged", PushNotificationTypeHelper.ToString(PushNotificationType.Acknowledged));
            Assert.Equal("40_InProgress", PushNotificationTypeHelper.ToString(PushNotificationType.InProgress));
            // A value outside the defined members gives an empty label instead of throwing.
            Assert.Equal(string.Empty, PushNotificationTypeHelper.ToString((PushNotificationType)99));
        }

        [Fact]
        public void CertificateInfoReadsACertificateOrNone()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=alarm.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Two enhanced key usage OIDs are added so that IntendedPurpose has names to join. The
            // validity starts a day back so the certificate is already current.
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1"), new Oid("1.3.6.1.5.5.7.3.2") }, false));
            var notAfter = DateTimeOffset.Now.AddDays(30);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), notAfter);

            var info = new CertificateInfo(certificate);
            Assert.True(info.WasFound);
            Assert.Equal("alarm.example", info.IssuedTo);
            Assert.Equal("alarm.example", info.IssuedBy);
            Assert.Equal(certificate.Thumbprint, info.ThumbPrint);
            Assert.Equal(certificate.NotAfter.ToShortDateString(), info.ExpirationDate);
            Assert.Equal(new Oid("1.3.6.1.5.5.7.3.1").FriendlyName + "," + new Oid("1.3.6.1.5.5.7.3.2").FriendlyName, info.IntendedPurpose);

            using var unnamed = new CertificateRequest(new X500DistinguishedName(""), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), notAfter);
            // With an empty subject IssuedTo is empty, while a subject holding only O= makes
            // IssuedBy the whole distinguished name text.
            Assert.Equal(string.Empty, new CertificateInfo(unnamed).IssuedTo);
            using var organization = new CertificateRequest("O=Alarm", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), notAfter);
            Assert.Equal("O=Alarm", new CertificateInfo(organization).IssuedBy);

            // The parameterless constructor means no certificate: WasFound is false and the text
            // properties are empty strings, not null.
            var none = new CertificateInfo();
            Assert.False(none.WasFound);
            Assert.Equal(string.Empty, none.IssuedTo);
            Assert.Equal(string.Empty, none.ThumbPrint);
            Assert.Equal(string.Empty, none.IntendedPurpose);
        }
    }
}
