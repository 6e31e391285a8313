using System.Drawing;
using System.Windows.Forms;

namespace GALVELIA.Browser
{
	partial class AssemblyPropertiesForm
	{
		private System.ComponentModel.IContainer components = null;
		private Label CodeBaseLabel, FileNameLabel, FullNameLabel, GlobalAssemblyCacheLabel, HostContextLabel, ImageRuntimeVersionLabel, LocationLabel, VersionLabel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// One row per property: a caption label, and beside it the label the constructor fills.
		/// </summary>
		private void InitializeComponent()
		{
			string[] captions = { "Code base", "File name", "Full name", "Global assembly cache", "Host context", "Image runtime version", "Location", "Version" };
			Label[] values = { this.CodeBaseLabel = new Label(), this.FileNameLabel = new Label(), this.FullNameLabel = new Label(), this.GlobalAssemblyCacheLabel = new Label(),
				this.HostContextLabel = new Label(), this.ImageRuntimeVersionLabel = new Label(), this.LocationLabel = new Label(), this.VersionLabel = new Label() };
			TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
			for (int i = 0; i < values.Length; i++)
			{
				table.Controls.Add(new Label { Text = captions[i], AutoSize = true }, 0, i);
				values[i].AutoSize = true;
				table.Controls.Add(values[i], 1, i);
			}
			this.ClientSize = new Size(640, 220);
			this.Controls.Add(table);
			this.Name = "AssemblyPropertiesForm";
			this.Text = "Assembly properties";
		}
	}
}
