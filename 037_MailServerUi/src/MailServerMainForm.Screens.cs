/*
 * Opens the message transfer dialog, passing whether the stop button is disabled. After it closes,
 * settings are reloaded so that the menu item is visible only while UseFileSystem is false.
 */
using System;
using System.Windows.Forms;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        private void transferMessagesToTheDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (XFerMessagesForm form = new XFerMessagesForm(!stopButton.Enabled))
            {
                form.ShowDialog(this);
            }
            serverSettings.Load();
            transferMessagesToTheDatabaseToolStripMenuItem.Visible = !serverSettings.UseFileSystem;
        }
    }
}
