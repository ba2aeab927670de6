/*
 * Background worker pair that creates a numbered series of accounts. DoWork runs off the UI thread
 * and returns the number of new accounts. RunWorkerCompleted reports that number or the error,
 * then reloads the user list.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        // Creates the numbered PA accounts (Prefix + number) in the current domain group, then marks paa.txt "AccountsExist"
        private void paaWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            PaaRecord paaRecord = (PaaRecord)e.Argument;
            // Read once, so every account goes into the group that was current when the work
            // started.
            string domainGroup = currentDomainGroup;
            int created = 0;
            // Both ends are inclusive: Prefix pa with 1 to 3 gives pa1, pa2 and pa3. When
            // StartingNumber exceeds EndingNumber nothing is created, but paa.txt is still
            // written.
            for (int number = paaRecord.StartingNumber; number <= paaRecord.EndingNumber; number++)
            {
                string userName = paaRecord.Prefix + number;
                // Existing names are skipped and not counted, so running again adds only the
                // missing accounts.
                if (Users.GetUserRecNo(serverSettings.ConnectionString, userName, domainGroup) != -1) continue;
                UserRecord userRecord = new UserRecord();
                // Defaults are applied first, so only the name, group and password differ from a
                // default user.
                userRecord.AssignDefaults(serverSettings.ConnectionString);
                userRecord.UserName = userName;
                userRecord.DomainGroup = domainGroup;
                userRecord.Password = paaRecord.Password;
                Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, userRecord, serverOptions);
                created++;
            }
            // Overwrites paa.txt; this happens only when the loop finishes without throwing.
            File.WriteAllText(Path.Combine(serverSettings.ProgramPath, "paa.txt"), "AccountsExist" + Environment.NewLine);
            e.Result = created;
        }

        private async void paaWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error, and the list is then not
            // reloaded.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show(e.Result + " account(s) created", "Create Accounts", MessageBoxButtons.OK, MessageBoxIcon.Information);
            await FillUsersAndDistribListsAsync(currentDomainGroup);
        }
    }
}
