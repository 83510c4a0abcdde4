/*
 * Drives the app's start through scripts given to Phone.Run and checks the printed screens, the
 * exit code and the saved preferences. Agreeing stores consent, time zone, UTC offset and device
 * name, so a second Run on the same Phone skips the terms and opens GoReader directly. I Disagree
 * closes the app with exit code 0 and stores False, so the next run shows the terms again.
 */
using System;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    public class AppStartTests : IClassFixture<OversightServerFixture>
    {
        [Fact]
        public void FirstStartAsksConsentThenTheHomePageShowsAndTheNextStartGoesStraightThere()
        {
            var phone = new Phone();
            var first = phone.Run("tap I Agree", "answer OK", "tap 3", "tap I Agree", "quit");
            Assert.Contains("=== TermsAndPrivacyView ===", first);
            Assert.Contains("Please read and agree to the terms and privacy", first);
            Assert.Contains("=== GoReader (GoReaderView) ===", first);
            Assert.Contains("SCAN NFC", first);
            Assert.Equal(0, phone.ExitCode);
            var saved = phone.Preferences;
            // The value is the text True, which is the form the Preferences stub's bool setter
            // writes with value.ToString().
            Assert.Equal("True", (string)saved["IsEulaAgree"]);
            Assert.False(string.IsNullOrEmpty((string)saved["TimeZoneId"]));
            Assert.NotNull(saved["UtcOffsetMinutes"]);
            Assert.Equal(Environment.MachineName, (string)saved["DeviceName"]);

            var second = phone.Run("quit");
            Assert.DoesNotContain("TermsAndPrivacyView", second);
            Assert.Contains("=== GoReader (GoReaderView) ===", second);
        }

        [Fact]
        public void IDisagreeClearsTheConsentAndClosesTheProgram()
        {
            var phone = new Phone();
            Assert.Contains("(the app has closed)", phone.Run("tap I Disagree"));
            Assert.Equal(0, phone.ExitCode);
            Assert.Equal("False", (string)phone.Preferences["IsEulaAgree"]);
            Assert.Contains("=== TermsAndPrivacyView ===", phone.Run("quit"));
        }
    }
}
