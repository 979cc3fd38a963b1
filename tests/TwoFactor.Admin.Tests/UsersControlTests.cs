/*
 * Drives the Users screen and its edit dialogs through their click handlers, then checks the
 * stored members, the raw settings and secrets files, and the list shown on screen. Each test
 * starts from two activated users and one enabled group, set up in the constructor. Rows are
 * picked by key, and dialog buttons are pressed inside the callback given to WithDialogs, which
 * also hands back the messages shown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IniParser;
using IniParser.Model;
using TwoFactor.Common;
using Xunit;

namespace TwoFactor.Admin.Tests
{
    /// <summary>
    /// The Users screen's actions through the real dialogs, checked in the settings and secrets files.
    /// </summary>
    public class UsersControlTests : AdminTest
    {
        /// <summary>
        /// The screen under test, created fresh for each test after the members exist, so its list
        /// shows them.
        /// </summary>
        private readonly UsersControl control;
        /// <summary>
        /// The screen's own list of members, read from the control by its field name and keyed by
        /// domain name.
        /// </summary>
        private readonly ListView list;

        public UsersControlTests()
        {
            ClearSettings();
            // alice and bob differ in channel, phone and email, so a change to one member can be
            // told apart from the other.
            AddActivatedUser(@"DOM\alice", ReceiveMethod.SMS, "+33611111111", "alice@example.com");
            AddActivatedUser(@"DOM\bob", ReceiveMethod.App, "+33622222222", "bob@example.com");
            // The group is only enabled, with no secret or channel.
            new TwoFactorMember(@"DOM\staff", MemberType.Group).Enable();
            control = Created(new UsersControl());
            list = Field<ListView>(control, "listViewMembers");
        }

        private static void AddActivatedUser(string domainName, string receiveBy, string phoneNumber, string email)
        {
            // The channel is set after Activate, because activating a member that lets the user
            // choose switches it to the App channel.
            TwoFactorMember user = new TwoFactorMember(domainName, MemberType.User);
            user.Enable();
            user.SetSecret("password", "secret");
            user.Activate();
            user.SetChannel(receiveBy, phoneNumber, email);
        }

        private static Dictionary<string, TwoFactorMember> Members()
        {
            return TwoFactorMember.GetAll().ToDictionary(member => member.DomainName);
        }

        /// <summary>
        /// The settings files are read as UTF-16, and the INI sections are named like
        /// "User\DOM\alice".
        /// </summary>
        private static IniData Read(string fileName)
        {
            return new FileIniDataParser().ReadFile(Path.Combine(SettingsFolder, fileName), Encoding.Unicode);
        }

        /// <summary>
        /// Selection only adds to what is already selected, so a test has to clear earlier picks
        /// itself.
        /// </summary>
        private void Select(params string[] domainNames)
        {
            foreach (string domainName in domainNames)
            {
                list.Items[domainName].Selected = true;
            }
        }

        [Fact]
        public void ListsUsersAndGroups()
        {
            // Rows appear in the order the members were added.
            Assert.Equal(new[] { @"DOM\alice", @"DOM\bob", @"DOM\staff" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
            // The cells are the name, the type, the activated flag, the channel, the phone and the
            // email, with the text translated through Lang.
            Assert.Equal(new[] { @"DOM\alice", Lang.Translate("twofactor", "user"), Lang.Translate("SettingsDefs", "yes"), Lang.Translate("V16", "Sms"), "+33611111111", "alice@example.com" },
                list.Items[@"DOM\alice"].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text));
            Assert.Equal(Lang.Translate("twofactor", "group"), list.Items[@"DOM\staff"].SubItems[1].Text);
        }

        [Fact]
        public void AddEnablesTheUserAndStoresThePickedPhoneNumber()
        {
            // The first action opens the add dialog, and the callback fills in the form that opens
            // and saves it.
            WithDialogs(() => Click(control, "ButtonAdd_Click"), form =>
            {
                // As a pick in the directory fills them.
                Field<TextBox>(form, "txtUserName").Text = @"DOM\carol";
                // MobilePhone is set through reflection, as picking a user in the directory would
                // set it, without any lookup.
                form.GetType().GetProperty("MobilePhone").SetValue(form, "+33633333333");
                Click(form, "btSaveUser_Click");
            });

            TwoFactorMember carol = Members()[@"DOM\carol"];
            // A new user starts with LetTheUserChoose but keeps the phone number from the pick.
            Assert.Equal((MemberType.User, ReceiveMethod.LetTheUserChoose, "+33633333333"), (carol.Type, carol.ReceiveBy, carol.PhoneNumber));
            // The raw file is checked too, because the member is stored under the section
            // "User\DOM\carol".
            Assert.Equal("yes", Read("twofactorauth.ini")[@"User\DOM\carol"]["Enabled"]);
            Assert.True(list.Items.ContainsKey(@"DOM\carol"));
        }

        [Fact]
        public void EditSetsTheChosenChannelOfOneUser()
        {
            Select(@"DOM\bob");
            WithDialogs(() => Click(control, "ButtonEdit_Click"), form =>
            {
                Assert.Equal("+33622222222", Field<TextBox>(form, "textBoxPhoneNumber").Text);
                // Index 2 is expected to store SMS, as the assertions after the dialog check.
                Field<ComboBox>(form, "comboBoxCodeVerificationType").SelectedIndex = 2;
                Field<TextBox>(form, "textBoxPhoneNumber").Text = "+33644444444";
                Click(form, "ButtonEditUser_Click");
            });

            TwoFactorMember bob = Members()[@"DOM\bob"];
            Assert.Equal((ReceiveMethod.SMS, "+33644444444", "bob@example.com"), (bob.ReceiveBy, bob.PhoneNumber, bob.Email));
            // Column 3 of the row shows the channel and is refreshed after the edit.
            Assert.Equal(Lang.Translate("V16", "Sms"), list.Items[@"DOM\bob"].SubItems[3].Text);
        }

        [Fact]
        public void BulkEditSetsTheReceiveMethodOnlyAndGroupsAreNotEditable()
        {
            Select(@"DOM\staff");
            // Edit stays disabled while a group is selected.
            Assert.False(Field<Button>(control, "buttonEdit").Enabled);
            // The group has to be deselected by hand, since Select does not clear it.
            list.Items[@"DOM\staff"].Selected = false;

            Select(@"DOM\alice", @"DOM\bob");
            WithDialogs(() => Click(control, "ButtonEdit_Click"), form =>
            {
                // With two users selected, the phone box is disabled, so only the receive method
                // can change.
                Assert.False(Field<TextBox>(form, "textBoxPhoneNumber").Enabled);
                // Index 3 is expected to store Email.
                Field<ComboBox>(form, "comboBoxCodeVerificationType").SelectedIndex = 3;
                Click(form, "ButtonEditUser_Click");
            });

            Dictionary<string, TwoFactorMember> members = Members();
            // Each user keeps the phone and email it had, and only ReceiveBy changes.
            Assert.Equal((ReceiveMethod.Email, "+33611111111", "alice@example.com"), (members[@"DOM\alice"].ReceiveBy, members[@"DOM\alice"].PhoneNumber, members[@"DOM\alice"].Email));
            Assert.Equal((ReceiveMethod.Email, "+33622222222", "bob@example.com"), (members[@"DOM\bob"].ReceiveBy, members[@"DOM\bob"].PhoneNumber, members[@"DOM\bob"].Email));
        }

        [Fact]
        public void RemoveDropsUsersWithTheirSecretAndGroups()
        {
            // A user and a group are removed together in one action.
            Select(@"DOM\alice", @"DOM\staff");
            Click(control, "ButtonRemove_Click");

            Assert.Equal(new[] { @"DOM\bob" }, Members().Keys);
            Assert.Equal(new[] { @"DOM\bob" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
            // alice's whole section goes from secrets.ini, not just her secret.
            Assert.False(Read("secrets.ini").Sections.ContainsSection(@"User\DOM\alice"));
            Assert.False(Read("twofactorauth.ini").Sections.ContainsSection(@"Group\DOM\staff"));
        }

        [Fact]
        public void ResetClearsTheSecretOfTheSelectedUser()
        {
            Select(@"DOM\alice");
            Click(control, "ButtonReset_Click");

            TwoFactorMember alice = Members()[@"DOM\alice"];
            Assert.Equal(("no", ReceiveMethod.LetTheUserChoose), (alice.Activated, alice.ReceiveBy));
            // Reset leaves the Secret key in place with an empty value.
            Assert.Equal("", Read("secrets.ini")[@"User\DOM\alice"]["Secret"]);
            // bob is not selected and stays activated.
            Assert.True(Members()[@"DOM\bob"].IsActivated);
        }

        [Theory]
        [InlineData("12ab", "", "twofactor", "phonenumberisinvalid")]
        [InlineData("", "alice.example.com", "V16", "InvalidEmail")]
        public void UserFormRefusesABadPhoneNumberOrEmail(string phoneNumber, string email, string section, string message)
        {
            using (UserForm form = new UserForm(ReceiveMethod.SMS, phoneNumber, false, email))
            {
                // WithDialogs returns the messages shown, and exactly one, the translated error,
                // is expected.
                List<string> messages = WithDialogs(() => Click(form, "ButtonEditUser_Click"));

                Assert.Equal(new[] { Lang.Translate(section, message) }, messages);
                // None means the form was not closed, so the user can correct the value.
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
