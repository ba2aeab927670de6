namespace MailServerUi
{
    partial class EditDefaultMailbagForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            okButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            helpButton = new System.Windows.Forms.Button();
            intervalBetweenAttemptsUpDown = new System.Windows.Forms.NumericUpDown();
            defaultMailbagRecordBindingSource = new System.Windows.Forms.BindingSource(components);
            intervalBetweenAttemptsLabel = new System.Windows.Forms.Label();
            numberOfAttemptsUpDown = new System.Windows.Forms.NumericUpDown();
            numberOfAttemptsLabel = new System.Windows.Forms.Label();
            suspendedCheckBox = new System.Windows.Forms.CheckBox();
            relayServerPortUpDown = new System.Windows.Forms.NumericUpDown();
            relayServerPortLabel = new System.Windows.Forms.Label();
            deliveryIntervalIncrementLabel = new System.Windows.Forms.Label();
            deliveryIntervalIncrementUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)intervalBetweenAttemptsUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)defaultMailbagRecordBindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numberOfAttemptsUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)relayServerPortUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)deliveryIntervalIncrementUpDown).BeginInit();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.Location = new System.Drawing.Point(45, 184);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 9;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(126, 184);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 10;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            helpButton.Location = new System.Drawing.Point(207, 184);
            helpButton.Name = "helpButton";
            helpButton.Size = new System.Drawing.Size(75, 23);
            helpButton.TabIndex = 11;
            helpButton.Text = "Help";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;
            // 
            // intervalBetweenAttemptsUpDown
            // 
            intervalBetweenAttemptsUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", defaultMailbagRecordBindingSource, "IntervalBetweenAttempts", true));
            intervalBetweenAttemptsUpDown.Location = new System.Drawing.Point(205, 115);
            intervalBetweenAttemptsUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            intervalBetweenAttemptsUpDown.Name = "intervalBetweenAttemptsUpDown";
            intervalBetweenAttemptsUpDown.Size = new System.Drawing.Size(77, 20);
            intervalBetweenAttemptsUpDown.TabIndex = 6;
            intervalBetweenAttemptsUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // defaultMailbagRecordBindingSource
            // 
            defaultMailbagRecordBindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IDefaultMailbagRecord);
            // 
            // intervalBetweenAttemptsLabel
            // 
            intervalBetweenAttemptsLabel.AutoSize = true;
            intervalBetweenAttemptsLabel.Location = new System.Drawing.Point(9, 117);
            intervalBetweenAttemptsLabel.Name = "intervalBetweenAttemptsLabel";
            intervalBetweenAttemptsLabel.Size = new System.Drawing.Size(134, 13);
            intervalBetweenAttemptsLabel.TabIndex = 5;
            intervalBetweenAttemptsLabel.Text = "Interval Between Attempts:";
            // 
            // numberOfAttemptsUpDown
            // 
            numberOfAttemptsUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", defaultMailbagRecordBindingSource, "NumberOfAttempts", true));
            numberOfAttemptsUpDown.Location = new System.Drawing.Point(205, 82);
            numberOfAttemptsUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            numberOfAttemptsUpDown.Name = "numberOfAttemptsUpDown";
            numberOfAttemptsUpDown.Size = new System.Drawing.Size(77, 20);
            numberOfAttemptsUpDown.TabIndex = 4;
            numberOfAttemptsUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numberOfAttemptsLabel
            // 
            numberOfAttemptsLabel.AutoSize = true;
            numberOfAttemptsLabel.Location = new System.Drawing.Point(9, 84);
            numberOfAttemptsLabel.Name = "numberOfAttemptsLabel";
            numberOfAttemptsLabel.Size = new System.Drawing.Size(103, 13);
            numberOfAttemptsLabel.TabIndex = 3;
            numberOfAttemptsLabel.Text = "Number of Attempts:";
            // 
            // suspendedCheckBox
            // 
            suspendedCheckBox.AutoSize = true;
            suspendedCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", defaultMailbagRecordBindingSource, "Suspended", true));
            suspendedCheckBox.Location = new System.Drawing.Point(12, 47);
            suspendedCheckBox.Name = "suspendedCheckBox";
            suspendedCheckBox.Size = new System.Drawing.Size(80, 17);
            suspendedCheckBox.TabIndex = 2;
            suspendedCheckBox.Text = "Suspended";
            suspendedCheckBox.UseVisualStyleBackColor = true;
            // 
            // relayServerPortUpDown
            // 
            relayServerPortUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", defaultMailbagRecordBindingSource, "RelayPort", true));
            relayServerPortUpDown.Location = new System.Drawing.Point(207, 12);
            relayServerPortUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            relayServerPortUpDown.Name = "relayServerPortUpDown";
            relayServerPortUpDown.Size = new System.Drawing.Size(77, 20);
            relayServerPortUpDown.TabIndex = 1;
            relayServerPortUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // relayServerPortLabel
            // 
            relayServerPortLabel.AutoSize = true;
            relayServerPortLabel.Location = new System.Drawing.Point(9, 14);
            relayServerPortLabel.Name = "relayServerPortLabel";
            relayServerPortLabel.Size = new System.Drawing.Size(93, 13);
            relayServerPortLabel.TabIndex = 0;
            relayServerPortLabel.Text = "Relay Server Port:";
            // 
            // deliveryIntervalIncrementLabel
            // 
            deliveryIntervalIncrementLabel.AutoSize = true;
            deliveryIntervalIncrementLabel.Location = new System.Drawing.Point(9, 150);
            deliveryIntervalIncrementLabel.Name = "deliveryIntervalIncrementLabel";
            deliveryIntervalIncrementLabel.Size = new System.Drawing.Size(136, 13);
            deliveryIntervalIncrementLabel.TabIndex = 7;
            deliveryIntervalIncrementLabel.Text = "Delivery Interval Increment:";
            // 
            // deliveryIntervalIncrementUpDown
            // 
            deliveryIntervalIncrementUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", defaultMailbagRecordBindingSource, "DeliveryIntervalIncrement", true));
            deliveryIntervalIncrementUpDown.Location = new System.Drawing.Point(204, 148);
            deliveryIntervalIncrementUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            deliveryIntervalIncrementUpDown.Name = "deliveryIntervalIncrementUpDown";
            deliveryIntervalIncrementUpDown.Size = new System.Drawing.Size(78, 20);
            deliveryIntervalIncrementUpDown.TabIndex = 8;
            deliveryIntervalIncrementUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // EditDefaultMailbagForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(297, 219);
            Controls.Add(deliveryIntervalIncrementUpDown);
            Controls.Add(deliveryIntervalIncrementLabel);
            Controls.Add(intervalBetweenAttemptsUpDown);
            Controls.Add(intervalBetweenAttemptsLabel);
            Controls.Add(numberOfAttemptsUpDown);
            Controls.Add(numberOfAttemptsLabel);
            Controls.Add(suspendedCheckBox);
            Controls.Add(relayServerPortUpDown);
            Controls.Add(relayServerPortLabel);
            Controls.Add(helpButton);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditDefaultMailbagForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Edit Default Mailbag";
            Load += EditDefaultMailbagForm_Load;
            ((System.ComponentModel.ISupportInitialize)intervalBetweenAttemptsUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)defaultMailbagRecordBindingSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)numberOfAttemptsUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)relayServerPortUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)deliveryIntervalIncrementUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.NumericUpDown intervalBetweenAttemptsUpDown;
        private System.Windows.Forms.Label intervalBetweenAttemptsLabel;
        private System.Windows.Forms.NumericUpDown numberOfAttemptsUpDown;
        private System.Windows.Forms.Label numberOfAttemptsLabel;
        private System.Windows.Forms.CheckBox suspendedCheckBox;
        private System.Windows.Forms.NumericUpDown relayServerPortUpDown;
        private System.Windows.Forms.Label relayServerPortLabel;
        private System.Windows.Forms.BindingSource defaultMailbagRecordBindingSource;
        private System.Windows.Forms.Label deliveryIntervalIncrementLabel;
        private System.Windows.Forms.NumericUpDown deliveryIntervalIncrementUpDown;
    }
}
