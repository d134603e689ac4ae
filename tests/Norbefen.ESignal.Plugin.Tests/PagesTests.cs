/*
 * Drives the connection settings and symbol lookup forms through their named controls, as a user
 * would, against the brokerage service shared by the "Brokerage" collection. Authorizing either
 * closes the form with settings or leaves it open with a failure message. Symbol lookup returns
 * platform-form symbols and keeps OK disabled after a failed lookup.
 */
using System;
using System.Windows.Forms;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Extensions;
using Xunit;

namespace Norbefen.ESignal.Plugin.Tests
{
    public class PagesTests : PluginTestBase
    {
        /// <summary>
        /// xUnit passes the shared Brokerage fixture because the base class belongs to the
        /// "Brokerage" collection.
        /// </summary>
        public PagesTests(Brokerage brokerage) : base(brokerage) { }

        [Fact]
        public void ConnectionSettingsPage_EmptyCode_StaysOpenWithoutSettings()
        {
            // An empty code fails: the form stays open and yields no settings.
            var page = Authorize("");
            using ((Form)page)
            {
                Assert.True(((Form)page).Visible);
                Assert.Null(page.ConnectionSettings);
                Assert.StartsWith("Authorization failed", ((Form)page).Controls["labelStatus"].Text);
            }
        }

        [Fact]
        public void ConnectionSettingsPage_ExchangesCodeForToken()
        {
            // The brokerage service accepts "code-1" and returns a token; success hides the form
            // with OK.
            var page = Authorize("code-1");
            using ((Form)page)
            {
                var settings = Assert.IsType<NorbefenConnectionSettings>(page.ConnectionSettings);
                Assert.Equal(DialogResult.OK, ((Form)page).DialogResult);
                Assert.False(((Form)page).Visible);
                Assert.Equal("code-1", settings.AuthCode);
                Assert.False(String.IsNullOrEmpty(settings.AccessToken));
                Assert.Equal(86400, settings.ExpiresIn);
                // IssuedAt is local time at the exchange, checked within a minute either way.
                Assert.InRange(settings.IssuedAt, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void SymbolLookupPage_GivesPlatformSymbols()
        {
            using (var page = (Form)Plugin.CreateSymbolLookupPage())
            {
                page.Show();
                Func<string, string> lookUp = symbol =>
                {
                    page.Controls["textBoxSymbol"].Text = symbol;
                    ((Button)page.Controls["buttonLookup"]).PerformClick();
                    return ((ISymbolLookupPage)page).Symbol;
                };

                // An incomplete symbol finds nothing, keeps the page open and leaves OK disabled.
                Assert.Null(lookUp("XYZ27011"));
                Assert.True(page.Visible);
                Assert.False(page.Controls["buttonOK"].Enabled);
                Assert.Equal("XYZ", lookUp("XYZ"));
                // A brokerage option symbol is returned in the eSignal form.
                Assert.Equal("O:XYZ 27A45.00D15", lookUp(Call));

                ((Button)page.Controls["buttonOK"]).PerformClick();
                // OK closes the page with the last looked-up symbol still set.
                Assert.Equal(DialogResult.OK, page.DialogResult);
                Assert.Equal("O:XYZ 27A45.00D15", ((ISymbolLookupPage)page).Symbol);
            }
        }
    }
}
