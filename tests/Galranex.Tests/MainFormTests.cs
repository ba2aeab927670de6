using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailServerUi;
using Xunit;
using static Galranex.Tests.UiTest;

namespace Galranex.Tests
{
    // Needs a display: run under Xvfb (xvfb-run). The window reads Settings.xml, so the file name is redirected here.
    [Collection("XmlServerSettings")]
    public class MainFormTests
    {
        [Fact]
        public void MainWindowListsTheUsersOfTheDatabase()
        {
            try
            {
                WithServer(server =>
                {
                    TestDb.CreateUser(server, "formuser", "Secret#123");
                    using (var form = new MailServerMainForm())
                    {
                        var users = Field<ListView>(form, "usersListView");
                        SynchronizationContext.SetSynchronizationContext(new TestThreadContext()); // WinForms put its own there
                        WindowsFormsSynchronizationContext.AutoInstall = false; // and would again for the wait form Load opens
                        form.Show(); // raises Load, which fills the lists from the database
                        WaitFor(() => users.Items.Cast<ListViewItem>().Any(i => i.Text == "formuser"));
                        form.Close();
                    }
                });
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }
    }
}
