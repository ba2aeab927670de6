/*
 * Loads the default mailbag record for the stored connection string when the form loads, binds it
 * to the controls through the binding source, and on OK commits the edits and writes the record
 * back before setting DialogResult to OK.
 */
using System;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;

namespace MailServerUi
{
    public partial class EditDefaultMailbagForm : System.Windows.Forms.Form
    {
        #region Members

        private string connString = "";
        private DefaultMailbagRecord mailbagRecord = null;

        #endregion Members

        #region Constructors

        public EditDefaultMailbagForm(string connString)
        {
            InitializeComponent();

            // Kept for Load and OK, which both pass it to Mailbags.
            this.connString = connString;
        }

        #endregion Constructors

        private void EditDefaultMailbagForm_Load(object sender, System.EventArgs e)
        {
            mailbagRecord = Mailbags.GetDefaultMailbagRecord(connString);
            // Swapping the designer's type placeholder for this instance makes the bound controls
            // show and edit its values.
            defaultMailbagRecordBindingSource.DataSource = mailbagRecord;
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Pushes any control value still pending into mailbagRecord, so the last edited field
            // is saved too.
            defaultMailbagRecordBindingSource.EndEdit();
            Mailbags.UpdateDefaultMailbagRecord(connString, mailbagRecord);
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, MailServerMainForm.HelpFileName, System.Windows.Forms.HelpNavigator.Topic, "DefaultMailbagSettings.htm");
        }
    }
}
