/*
 * Covers the counting of code requests, the request settings, the AES helpers, the cache of used
 * codes, the QR image and the version table, each against a cleaned install. Requests are written
 * to the file at TwoFaRequestPath and read back by new instances. Settings and version tables are
 * written as INI text into UserDesktopFilesPath before they are read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TwoFactor.Common.Helper;
using TwoFactor.Common.TwoFactor;
using Xunit;

namespace TwoFactor.Common.Tests
{
    public class RequestsAndCodesTests
    {
        public RequestsAndCodesTests()
        {
            TestInstall.Clean();
        }

        [Fact]
        public void SmsRequestsAreCountedListedAndReset()
        {
            // The lower bound goes back one second so that a stored time with coarser precision
            // still falls inside the range.
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            var request = new TwoFaRequest(@"CORP\bob", Product.TwoFaRequestPath);
            request.Increment();
            // Two increments of one user give one record with Requests equal to 2.
            request.Increment();

            TwoFaRequest stored = TwoFaRequest.Get(Product.TwoFaRequestPath).Single();
            Assert.Equal(@"CORP\bob", stored.DomainName);
            Assert.Equal(2, stored.Requests);
            Assert.InRange(stored.Since, before, DateTime.UtcNow);

            stored.Reset();
            // Reset removes the record itself, so Get returns nothing.
            Assert.Empty(TwoFaRequest.Get(Product.TwoFaRequestPath));
        }

        [Fact]
        public void SmsRequestWindowStartIsKeptUnderACultureWithOtherSeparators()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // fi-FI writes times with "." as the separator, so a start time written and read
                // with culture rules would not survive.
                CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
                DateTime before = DateTime.UtcNow.AddSeconds(-1);
                new TwoFaRequest(@"CORP\eve", Product.TwoFaRequestPath).Increment();

                // A new instance reads the stored start back from the file, which shows the value
                // survived being written.
                Assert.InRange(new TwoFaRequest(@"CORP\eve", Product.TwoFaRequestPath).Since, before, DateTime.UtcNow);
            }
            finally
            {
                // The finally block restores the culture and removes eve's record, so neither
                // affects other tests.
                CultureInfo.CurrentCulture = culture;
                new TwoFaRequest(@"CORP\eve", Product.TwoFaRequestPath).Reset();
            }
        }

        [Fact]
        public void CustomSmsProviderReportsARequestThatFails()
        {
            // The request is expected to fail, and TrySendSms reports that as false with an error
            // text.
            bool sent = SmsProvider.CustomSmsProviderMessage.TrySendSms(new TalteriaSmsConfiguration(true, "context", "%CODE%"), "+33612345678", "123456", out string error);

            Assert.False(sent);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void RequestSettingsReplaceInvalidValuesWithTheDefaults()
        {
            string file = Path.Combine(Product.UserDesktopFilesPath, "SmsRequests.ini");
            // A period of 0 and a non-numeric threshold are both invalid, so each falls back to
            // its default.
            File.WriteAllText(file, "[Global]\nPeriod = 0\nThreashold = many\n");

            var settings = new TwoFaRequestSettings(Product.UserDesktopFilesPath);

            Assert.Equal(TwoFaRequestSettings.DefaultPeriod, settings.Period);
            Assert.Equal(TwoFaRequestSettings.DefaultThreashold, settings.Threashold);
            settings.Threashold = 3;
            // A valid value saved this way is read back unchanged by a new instance.
            settings.Save();
            Assert.Equal(3, new TwoFaRequestSettings(Product.UserDesktopFilesPath).Threashold);
        }

        [Fact]
        public void EncryptedTextComesBackOnlyWithTheSamePassword()
        {
            string cipher = AESEncryption.Encrypt("AC0123456789", "right password");

            Assert.NotEqual("AC0123456789", cipher);
            Assert.Equal("AC0123456789", AESEncryption.Decrypt(cipher, "right password"));
            string wrong = null;
            // A wrong password may either throw on the padding or decrypt to other bytes, so
            // either outcome passes.
            Exception error = Record.Exception(() => wrong = AESEncryption.Decrypt(cipher, "wrong password"));
            Assert.True(error is CryptographicException || wrong != "AC0123456789");
        }

        [Fact]
        public void AuthorizationCodeIsRefusedOnceUsedButAcceptedAgainFromTheSessionClient()
        {
            // The first use of a code is accepted and the second is refused.
            Assert.True(AuthorizationCodeCache.Add(new AuthorizationCodeCache("482913", 5)));
            Assert.False(AuthorizationCodeCache.Add(new AuthorizationCodeCache("482913", 5)));
            // With fromAPSC set, the same code is accepted again.
            Assert.True(AuthorizationCodeCache.Add(new AuthorizationCodeCache("482913", 5), fromAPSC: true));
            // A different code is unaffected by the first one.
            Assert.True(AuthorizationCodeCache.Add(new AuthorizationCodeCache("107754", 5)));
        }

        [Fact]
        public void QrCodeProviderGivesAJpeg()
        {
            var provider = DefaultProviders.DefaultQrCodeProvider;

            byte[] image = provider.GetQrCodeImage("otpauth://totp/HOST:bob?secret=JBFHX9CSUMMI2IFV", 4);

            Assert.Equal("image/jpeg", provider.GetMimeType());
            // Every JPEG starts with the bytes FF D8 FF.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, image.Take(3).ToArray());
        }

        [Fact]
        public void VersionIsCompatibleOnlyWhenTheTableListsThisPlatform()
        {
            string table = Path.Combine(Product.UserDesktopFilesPath, "svcmain_versions.txt");
            // Without a table, any version counts as compatible.
            File.Delete(table);
            Assert.True(Compatibility.IsVersionCompatible("10.1.2"));

            // The table lists both platforms for 10.1.2, none for 10.1.3, and for 10.1.4 only the
            // platform this process is not running on.
            File.WriteAllText(table, "[compatibility]\n10.1.2 = X86,X64\n10.1.3 =\n10.1.4 = " + (Environment.Is64BitProcess ? "X86" : "X64") + "\n");
            Assert.True(Compatibility.IsVersionCompatible("10.1.2"));
            Assert.False(Compatibility.IsVersionCompatible("10.1.3"));
            Assert.False(Compatibility.IsVersionCompatible("10.1.4"));
            // Once a table exists, a version it does not list is refused.
            Assert.False(Compatibility.IsVersionCompatible("9.9"));
        }
    }
}
