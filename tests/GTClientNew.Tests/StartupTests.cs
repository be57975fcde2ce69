/*
 * Covers sign-in and startup: the first-login dialog, the server's validation answers, and the
 * member fetch that fills only an empty table. The update check runs against a second server
 * through a separate AppDomain whose configuration points the API client at the other port.
 */
using GTClientNew.Services;
using GTClientNew.UI;

namespace GTClientNew.Tests
{
    public class StartupTests : TestBase
    {
        [Fact]
        public void FirstLoginStoresCodeAndKeyAndRefusesABlankOne()
        {
            var settings = Db.LoadSettings();
            settings.Code = "";
            // A nonzero LastOID shows that saving the login keeps it.
            settings.LastOID = 42;
            var form = new frmAuthSetup(settings);
            form.Show();
            Get<TextBox>(form, "txtAuthKey").Text = "key-cd2";
            Get<Button>(form, "btnOK").PerformClick();
            Assert.Contains("Code", Get<Label>(form, "lblStatus").Text);
            // A DialogResult of None keeps the dialog open after a refused OK.
            Assert.Equal(DialogResult.None, form.DialogResult);

            Get<TextBox>(form, "txtCode").Text = " CD2 ";
            Get<Button>(form, "btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            var stored = Db.LoadSettings();
            // The code is stored trimmed, with the key and the earlier LastOID.
            Assert.Equal(("CD2", "key-cd2", 42L), (stored.Code, stored.AuthKey, stored.LastOID));
        }

        [Fact]
        public void ValidationTellsActiveDeactivatedAndWrongKeyApart()
        {
            using var api = new ApiClient();
            Assert.True(api.ValidateAsync("AB1", "key-ab1").Result!.ok);
            var deactivated = api.ValidateAsync("ZZ9", "key-zz9").Result!;
            Assert.False(deactivated.ok);
            Assert.Contains("DEACTIV", deactivated.status);
            var wrong = api.ValidateAsync("AB1", "nope").Result!;
            Assert.False(wrong.ok);
            // A wrong key fails without the deactivation marker, so the two failures can be told
            // apart.
            Assert.DoesNotContain("DEACTIV", wrong.status + wrong.error);

            // Members are fetched only into an empty table.
            var fetchMembers = typeof(UpdateService).Assembly.GetType("GTClientNew.Program")!
                .GetMethod("TryFetchMembersIfEmpty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
            // The method is private and static on Program, so it is invoked through reflection.
            fetchMembers.Invoke(null, new object[] { Db, api, "AB1", "key-ab1" });
            Assert.Equal(5, Db.GetAllMembers().Count);
            Db.SaveMembers(new[] { new Models.MemberModel { code = "AB1" } });
            fetchMembers.Invoke(null, new object[] { Db, api, "AB1", "key-ab1" });
            // A table that is not empty is left alone, so only the one saved member remains.
            Assert.Single(Db.GetAllMembers());
        }

        [Fact]
        public void UpdateIsOfferedOnlyForANewerServerVersion()
        {
            Assert.Null(new UpdateService(new ApiClient()).CheckForUpdateAsync().Result);

            // test.sh starts a second stand-in server on 5081 that offers 9.9.9; a domain of its
            // own reads an App.config pointing there.
            var config = Path.Combine(AppFolder, "newer.config");
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(":5080", ":5081"));
            // The new domain reads the rewritten configuration file, so an ApiClient created there
            // addresses the other port.
            var domain = AppDomain.CreateDomain("newer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            domain.DoCallBack(CheckForUpdate);
            Assert.Equal("9.9.9", domain.GetData("offered"));
            AppDomain.Unload(domain);
        }

        /// <summary>
        /// Runs inside the created domain and hands back the offered version, or null, through
        /// domain data, because the callback cannot return a value.
        /// </summary>
        private static void CheckForUpdate() =>
            AppDomain.CurrentDomain.SetData("offered", new UpdateService(new ApiClient()).CheckForUpdateAsync().Result?.version);
    }
}
