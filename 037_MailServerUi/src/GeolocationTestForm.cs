/*
 * Checks the typed address, runs the country lookup with the given key and flag on a worker
 * thread, and shows either the country code or the error text in the result label.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Tests the IP to Geolocation API key: looks up the country of an address through the geolocation web API
	public class GeolocationTestForm : Form
	{
		private readonly string apiKey;
		private readonly bool secure;
		private TextBox ipAddressTextBox;
		private Button testButton;
		private Label resultLabel;
		private Button closeButton;

		public GeolocationTestForm(string apiKey, bool secure)
		{
			this.apiKey = apiKey;
			this.secure = secure;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ipAddressTextBox = new TextBox { Location = new Point(90, 12), Size = new Size(150, 20), MaxLength = 64 };
			testButton = new Button { Text = "Test", Location = new Point(248, 10), Size = new Size(75, 23) };
			resultLabel = new Label { Location = new Point(10, 44), Size = new Size(313, 40) };
			closeButton = new Button { Text = "Close", Location = new Point(248, 90), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			testButton.Click += testButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "IP address:", Location = new Point(10, 15), AutoSize = true }, ipAddressTextBox, testButton, resultLabel, closeButton });
			Text = "Test IP to Geolocation";
			ClientSize = new Size(335, 125);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = testButton;
			CancelButton = closeButton;
		}

		private async void testButton_Click(object sender, EventArgs e)
		{
			string ip = ipAddressTextBox.Text.Trim();
			if (!IpUtils.IpAddressOk(ip))
			{
				MessageBox.Show("Please specify a valid IP address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The button is disabled so a second test cannot start while one runs; the finally
			// block re-enables it even when the lookup throws.
			testButton.Enabled = false;
			resultLabel.Text = "Testing...";
			try
			{
				CountrylookupGeoLocation lookup = new CountrylookupGeoLocation(apiKey, secure);
				// Task.Run keeps the blocking lookup off the UI thread, and the await resumes on
				// the UI thread to update the label.
				string countryCode = await Task.Run(() => lookup.LookupCountryCode(ip));
				resultLabel.Text = "The API key works: " + ip + " is in country " + countryCode;
			}
			catch (Exception ex)
			{
				// Errors go to the result label instead of a message box.
				resultLabel.Text = ex.Message;
			}
			finally
			{
				testButton.Enabled = true;
			}
		}
	}
}
