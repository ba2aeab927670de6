using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;
using static Galranex.Tests.UiTest;

namespace Galranex.Tests
{
    // The admin program's own screens, driven through their handlers. Needs a display: run under Xvfb (xvfb-run).
    // The screens read Settings.xml, so the file name is redirected to the test install.
    [Collection("XmlServerSettings")]
    public class ScreenTests
    {
        [Fact]
        public void EditUserFormSavesANewUserThatUsersFinds()
        {
            WithServer(server =>
            {
                using (var form = new EditUserForm(server.Options))
                {
                    // Set after the constructor, because WinForms installs its own context when
                    // the form's first control is created. That context posts to a message loop
                    // the test does not run.
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext()); // WinForms put its own there
                    Task fill = form.SetDomainGroupNameAsync("_Default");
                    // The domain group has to be set before Show, because Load reads it.
                    WaitFor(() => fill.IsCompleted);
                    form.Show(); // Load fills the page size and the anti-spam state
                    form.userNameTextBox.Text = "screenuser";
                    Field<TextBox>(form, "passwordTextBox").Text = "Screen#123";
                    Field<TextBox>(form, "confirmPasswordTextBox").Text = "Screen#123";
                    // Without this the typed text never reaches the record, since the bindings
                    // write only on validation.
                    form.ValidateChildren(); // the bound fields write to the record as when the user leaves them
                    // The handler is private, so it is invoked by name.
                    Invoke(form, "okButton_Click");
                    // DialogResult is set only once the asynchronous save completes.
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                }

                UserRecord user = Users.GetUserRecord(server.ConnectionString, "screenuser", "_Default");
                Assert.NotNull(user);
                Assert.Equal("", user.AliasOf);
                Assert.Equal(-1, user.SARejectAction); // no SpamAssassin entry chosen: inherited
                Assert.Contains("screenuser", Users.GetPrincipalUsers(server.ConnectionString, "_Default"));
                Assert.True(Users.Authenticate(server.ConnectionString, "screenuser", "_Default", "Screen#123"));
            });
        }

        [Fact]
        public void ServerOptionsFormSavesOptionsThatSqlServerOptionsReadsBack()
        {
            WithServer(server =>
            {
                using (var form = new ServerOptionsForm())
                {
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext());
                    form.Show(); // Load reads the options and the smart server
                    // Load reads the smart server asynchronously. Editing before it arrives would
                    // be overwritten.
                    WaitFor(() => Field<object>(form, "smartServer") != null);
                    Field<TextBox>(form, "localHostTextBox").Text = "mail.screens.example";
                    Field<TextBox>(form, "dnsServerTextBox").Text = "127.0.0.1,127.0.0.2";
                    Field<TabControl>(form, "theTabControl").SelectedTab = Field<TabPage>(form, "smartServerTabPage");
                    Field<TextBox>(form, "hostTextBox").Text = "smart.screens.example";
                    form.ValidateChildren();
                    Invoke(form, "OkButton_Click");
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                }

                SqlServerOptions options = SqlServerOptions.Create(server.ConnectionString);
                Assert.Equal("mail.screens.example", options.LocalHost);
                Assert.Equal("127.0.0.1,127.0.0.2", options.DnsServers);
                Assert.Equal("smart.screens.example", SmartServer.CreateSmartServerAsync(server.ConnectionString).Result.Host);
            });
        }
    }
}
