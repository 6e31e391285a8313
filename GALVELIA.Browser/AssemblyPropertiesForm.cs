/*
 * Shows the identity details of one assembly in a read-only dialog, copying each value into its
 * own label once, when the form is built.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using GALVELIA.Common;
using System.IO;

namespace GALVELIA.Browser
{
	public partial class AssemblyPropertiesForm : Form
	{
		private readonly LoggerDelegate Logger;

		public AssemblyPropertiesForm(Assembly ass, LoggerDelegate logger)
		{
			this.InitializeComponent();
			this.Logger = logger;
			// The null check comes after InitializeComponent, so the form's controls exist before
			// the exception is thrown.
			if (ass == null)
				throw new ArgumentException("Parameter can not be null", "ass");
			this.CodeBaseLabel.Text = ass.CodeBase;
			this.FileNameLabel.Text = Path.GetFileName(ass.Location);
			this.FullNameLabel.Text = ass.FullName;
			this.GlobalAssemblyCacheLabel.Text = ass.GlobalAssemblyCache.ToString();
			this.HostContextLabel.Text = ass.HostContext.ToString();
			this.ImageRuntimeVersionLabel.Text = ass.ImageRuntimeVersion;
			this.LocationLabel.Text = ass.Location;
			this.VersionLabel.Text = ass.FullName.Substring(ass.FullName.IndexOf("Version="));
		}
	}
}
