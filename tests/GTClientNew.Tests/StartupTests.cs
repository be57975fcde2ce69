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
            settings.LastOID = 42;
            var form = new frmAuthSetup(settings);
            form.Show();
            Get<TextBox>(form, "txtAuthKey").Text = "key-cd2";
            Get<Button>(form, "btnOK").PerformClick();
            Assert.Contains("Code", Get<Label>(form, "lblStatus").Text);
            Assert.Equal(DialogResult.None, form.DialogResult);

            Get<TextBox>(form, "txtCode").Text = " CD2 ";
            Get<Button>(form, "btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            var stored = Db.LoadSettings();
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
            Assert.DoesNotContain("DEACTIV", wrong.status + wrong.error);
        }
    }
}
