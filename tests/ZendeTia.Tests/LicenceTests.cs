/*
 * Drives the app to the licence screen and checks both ways out of it, and also checks an
 * encryption round trip. OpenLicenceScreen builds the starting state for each licence test: a
 * fresh session and forty saved cards, then the add-card click that brings up the trial notice
 * and, once that is closed, the LicenseCode window. The activation test sends web requests through
 * a local LicenseServer and puts the previous proxy back afterwards, since DefaultWebProxy is
 * process-wide.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Controls;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class LicenceTests : AppTest
    {
        /// <summary>A set of 40 saved cards; the add-card button at the trial limit, its notice closed: the licence screen.</summary>
        static LicenseCode OpenLicenceScreen()
        {
            AppSession.StartFresh();
            CardsTests.OpenNewSet();
            CardsTests.AddCards(40);
            Input.Click(AppSession.Find<Button>("BtnSave"));
            Input.Click(AppSession.Find<Button>("BtnAddCard"));
            Input.Click(AppSession.Window<TrialMode>().FindName("OKButton") as Button);
            return (LicenseCode)AppSession.Window<LicenseCode>();
        }

        [Fact]
        public void ActivationIsRefusedByTheServerAndTheAppCloses()
        {
            var window = OpenLicenceScreen();
            var key = (TextBox)window.FindName("txtSerialNumber");
            var ok = (Button)window.FindName("OKButton");
            // At 35 characters the OK button stays disabled; typing a 36th character enables it.
            Input.Type(key, new string('K', 35));
            Assert.False(ok.IsEnabled);
            Input.Type(key, "K");
            Assert.True(ok.IsEnabled);

            var proxy = WebRequest.DefaultWebProxy;
            // The proxy port is the value LicenseServer.Start returns, so requests that use the
            // default proxy reach the local server.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", LicenseServer.Start(0));
            try
            {
                Input.Click(ok);
                Assert.True(Host.WaitUntil(() => !Host.IsRunning));
            }
            finally { WebRequest.DefaultWebProxy = proxy; }

            Assert.Equal("Registration is not valid", Host.Messages.Last());
            Assert.False(window.isValidLicense());
            // A refused licence is not kept: after a restart, another add-card click brings the
            // trial notice back.
            AppSession.Restart();
            CardsTests.OpenSet();
            Input.Click(AppSession.Find<Button>("BtnAddCard"));
            Assert.NotNull(AppSession.Window<TrialMode>());
        }

        [Fact]
        public void CancelOnTheLicenceScreenShutsTheAppDown()
        {
            var window = OpenLicenceScreen();

            Input.Click(window.FindName("CancelButton") as Button);

            Assert.False(Host.IsRunning);
            Assert.Null(AppSession.Window<LicenseCode>());
        }

        [Fact]
        public void DecryptingTheEncryptedStreamGivesTheInputBack()
        {
            // Repeats a 22-character string 1000 times, giving 22,000 bytes of UTF-8 input.
            var input = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("ZendeTia card storage ", 1000)));
            var encrypted = new MemoryStream();

            EncryptionUtility.Encrypt(new MemoryStream(input), "pass word", encrypted);

            // Only the first input.Length bytes are compared, so the encrypted stream may be
            // longer without affecting the check.
            Assert.NotEqual(input, encrypted.ToArray().Take(input.Length));
            var decrypted = EncryptionUtility.Decrypt(encrypted, "pass word");
            Assert.Equal(input, ((MemoryStream)decrypted).ToArray());
        }
    }
}
