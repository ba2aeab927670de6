/*
 * Draws one horizontal bar per entry of Coll on a double-buffered panel, repainting whenever the
 * panel is resized. Bars are scaled so that the largest parseable value fills the free width. The
 * caller fills Coll before showing the form; an empty Coll leaves the panel blank.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Bar chart of the server statistics (name -> count, as StatsManager.GetStatsCollectionAsync gives them), drawn with GDI+
	public class StatsChartForm : Form
	{
		private Panel chartPanel;
		private Button closeButton;

		public NameValueCollection Coll { get; set; } = new NameValueCollection();

		public StatsChartForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			chartPanel = new DoubleBufferedPanel { Dock = DockStyle.Fill, BackColor = Color.White };
			chartPanel.Paint += chartPanel_Paint;
			chartPanel.Resize += (s, e) => chartPanel.Invalidate();
			closeButton = new Button { Text = "Close", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(4) };
			buttons.Controls.Add(closeButton);
			Controls.Add(chartPanel);
			Controls.Add(buttons);
			CancelButton = closeButton;
			ClientSize = new Size(640, 480);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Statistics";
		}

		private void chartPanel_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int count = Coll.Count;
			if (count == 0) return;
			// Starting at 1 avoids division by zero when every value is zero, negative or
			// unparseable.
			long max = 1;
			for (int i = 0; i < count; i++)
			{
				long value;
				if (long.TryParse(Coll[i], out value) && value > max) max = value;
			}
			const int labelWidth = 170, valueWidth = 70, margin = 10;
			// Rows share the panel height evenly but stay between 14 and 30 pixels. With a
			// 446-pixel panel and 10 entries, (446 - 20) / 10 = 42 is capped to 30. With 40
			// entries, 10 is raised to 14, and the rows past the bottom fall outside the panel.
			int rowHeight = Math.Max(14, Math.Min(30, (chartPanel.ClientSize.Height - 2 * margin) / count));
			int barSpace = Math.Max(10, chartPanel.ClientSize.Width - labelWidth - valueWidth - 2 * margin);
			using (var textBrush = new SolidBrush(Color.Black))
			using (var barBrush = new SolidBrush(Color.SteelBlue))
			{
				var format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
				for (int i = 0; i < count; i++)
				{
					long value;
					// A value that does not parse as a long is drawn as 0, with the minimum
					// 1-pixel bar.
					long.TryParse(Coll[i], out value);
					int y = margin + i * rowHeight;
					g.DrawString(Coll.GetKey(i), Font, textBrush, new RectangleF(margin, y, labelWidth - 5, rowHeight), format);
					// Example: value 50, max 200 and barSpace 400 give a 100-pixel bar, and the
					// number is printed 4 pixels after the bar's end.
					int width = (int)(barSpace * (double)value / max);
					g.FillRectangle(barBrush, margin + labelWidth, y + 2, Math.Max(1, width), rowHeight - 4);
					g.DrawString(value.ToString("N0"), Font, textBrush, new RectangleF(margin + labelWidth + width + 4, y, valueWidth, rowHeight), format);
				}
			}
		}

		private class DoubleBufferedPanel : Panel
		{
			public DoubleBufferedPanel()
			{
				DoubleBuffered = true;
				ResizeRedraw = true;
			}
		}
	}
}
