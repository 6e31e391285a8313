/*
 * A WinForms dialog lets the user pick a connection type and edit a ViewType's collection name and
 * connection settings. The constructor fills the toolbar combo box with connection types found by
 * reflection. It then points the property grid at a wrapper around the view's current connection.
 * Picking a type builds a wrapper that installs a fresh connection on the view and retargets the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GALVELIA.Simple;

namespace GALVELIA.Browser
{
	/// <summary>
	/// Edits the view's Connection in place, and edits take effect immediately. Cancel does not
	/// restore the earlier settings.
	/// </summary>
	public class EditConnectionForm : Form
	{
		/// <summary>
		/// A combo box item holding a Type. The combo box displays ToString, which gives Type.Name
		/// without its namespace.
		/// </summary>
		private class ConnectionTypeWrapper
		{
			public Type TheType
			{
				get;
				set;
			}
			public override string ToString()
			{
				return this.TheType.Name;
			}
		}
		/// <summary>
		/// The property grid's target. It exposes the view's collection name and its connection
		/// object.
		/// </summary>
		private class ConnectionWrapper
		{
			private ViewType View
			{
				get;
				set;
			}
			public string Collection
			{
				get
				{
					return this.View.CollectionName;
				}
				set
				{
					this.View.CollectionName = value;
				}
			}
			[TypeConverter(typeof(GALVELIA.Common.GenericTypeConverter))]
			public CIP4ConnectionAttribute Connection
			{
				get;
				set;
			}
			/// <summary>
			/// Replaces the view's connection at once with a default instance of connectionType,
			/// discarding the previous settings. connectionType needs a public parameterless
			/// constructor.
			/// </summary>
			public ConnectionWrapper(ViewType view, Type connectionType)
			{
				this.View = view;
				this.Collection = view.CollectionName;
				view.Connection = (CIP4ConnectionAttribute)Activator.CreateInstance(connectionType);
				this.Connection = view.Connection;
			}
			/// <summary>
			/// Leaves the view untouched. Grid edits to Connection change the same object the view
			/// holds, and Collection edits pass through its setter into view.CollectionName.
			/// </summary>
			public ConnectionWrapper(ViewType view)
			{
				this.View = view;
				this.Connection = view.Connection;
			}
		}
		private ToolStrip toolStrip1;
		private StatusStrip statusStrip1;
		private ToolStripButton helpToolStripButton;
		private ToolStripComboBox ConnectionTypeComboBox;
		private ToolStripStatusLabel TheStatusLabel;
		private PropertyGrid ConnectionDataPropertyGrid;
		private Button TheCancelButton;
		private Button TheOKButton;
		private IContainer components = null;
		private ViewType View
		{
			get;
			set;
		}
		public EditConnectionForm(ViewType view)
		{
			this.InitializeComponent();
			this.View = view;
			// Only the assembly that defines CIP4ConnectionAttribute is scanned.
			System.Type[] types = typeof(CIP4ConnectionAttribute).Assembly.GetTypes();
			for (int i = 0; i < types.Length; i++)
			{
				Type type = types[i];
				// Only direct subclasses qualify. Types that derive from a subclass are not
				// listed.
				if (type.BaseType == typeof(CIP4ConnectionAttribute))
				{
					this.ConnectionTypeComboBox.Items.Add(new EditConnectionForm.ConnectionTypeWrapper
					{
						TheType = type
					});
				}
			}
			// The grid first shows the existing connection. The combo box starts with no
			// selection, so nothing is replaced until the user picks a type.
			this.ConnectionDataPropertyGrid.SelectedObject = new EditConnectionForm.ConnectionWrapper(view);
		}
		private void ConnectionTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A selection change always replaces the connection, even when the same type is picked
			// again.
			if (!(this.ConnectionTypeComboBox.SelectedItem is EditConnectionForm.ConnectionTypeWrapper))
			{
				return;
			}
			// The wrapper constructor overwrites view.Connection before the grid is given the new
			// target.
			this.ConnectionDataPropertyGrid.SelectedObject = new EditConnectionForm.ConnectionWrapper(this.View, ((EditConnectionForm.ConnectionTypeWrapper)this.ConnectionTypeComboBox.SelectedItem).TheType);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The OK and Cancel buttons have DialogResult set, so in a modal dialog a click closes the
		/// form with that result; no code handles the clicks.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EditConnectionForm));
			this.toolStrip1 = new ToolStrip();
			this.helpToolStripButton = new ToolStripButton();
			this.ConnectionTypeComboBox = new ToolStripComboBox();
			this.statusStrip1 = new StatusStrip();
			this.TheStatusLabel = new ToolStripStatusLabel();
			this.ConnectionDataPropertyGrid = new PropertyGrid();
			this.TheCancelButton = new Button();
			this.TheOKButton = new Button();
			this.toolStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.helpToolStripButton,
				this.ConnectionTypeComboBox
			});
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(530, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// helpToolStripButton
			// 
			this.helpToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.helpToolStripButton.Image = (Image)resources.GetObject("helpToolStripButton.Image");
			this.helpToolStripButton.ImageTransparentColor = Color.Magenta;
			this.helpToolStripButton.Name = "helpToolStripButton";
			this.helpToolStripButton.Size = new Size(23, 22);
			this.helpToolStripButton.Text = "He&lp";
			this.helpToolStripButton.ToolTipText = "Select a connection type from \r\nthe drop down box, fill in the \r\nproperties and close the form\r\n(there is no undo...)";
			// 
			// ConnectionTypeComboBox
			// 
			this.ConnectionTypeComboBox.Alignment = ToolStripItemAlignment.Right;
			this.ConnectionTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ConnectionTypeComboBox.Name = "ConnectionTypeComboBox";
			this.ConnectionTypeComboBox.Size = new Size(200, 25);
			this.ConnectionTypeComboBox.SelectedIndexChanged += new EventHandler(this.ConnectionTypeComboBox_SelectedIndexChanged);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.TheStatusLabel
			});
			this.statusStrip1.Location = new Point(0, 354);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new Size(530, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// TheStatusLabel
			// 
			this.TheStatusLabel.Name = "TheStatusLabel";
			this.TheStatusLabel.Size = new Size(23, 17);
			this.TheStatusLabel.Text = "OK";
			// 
			// ConnectionDataPropertyGrid
			// 
			this.ConnectionDataPropertyGrid.Dock = DockStyle.Fill;
			this.ConnectionDataPropertyGrid.Location = new Point(0, 25);
			this.ConnectionDataPropertyGrid.Name = "ConnectionDataPropertyGrid";
			this.ConnectionDataPropertyGrid.Size = new Size(530, 329);
			this.ConnectionDataPropertyGrid.TabIndex = 2;
			// 
			// TheCancelButton
			// 
			this.TheCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.TheCancelButton.DialogResult = DialogResult.Cancel;
			this.TheCancelButton.Font = new Font("Constantia", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.TheCancelButton.ImageAlign = ContentAlignment.TopCenter;
			this.TheCancelButton.Location = new Point(469, 355);
			this.TheCancelButton.Margin = new Padding(3, 0, 3, 3);
			this.TheCancelButton.Name = "TheCancelButton";
			this.TheCancelButton.Size = new Size(47, 20);
			this.TheCancelButton.TabIndex = 3;
			this.TheCancelButton.Text = "Cancel";
			this.TheCancelButton.TextAlign = ContentAlignment.TopCenter;
			this.TheCancelButton.UseVisualStyleBackColor = true;
			// 
			// TheOKButton
			// 
			this.TheOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.TheOKButton.DialogResult = DialogResult.OK;
			this.TheOKButton.Font = new Font("Constantia", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.TheOKButton.ImageAlign = ContentAlignment.TopCenter;
			this.TheOKButton.Location = new Point(416, 355);
			this.TheOKButton.Margin = new Padding(3, 0, 3, 3);
			this.TheOKButton.Name = "TheOKButton";
			this.TheOKButton.Size = new Size(47, 20);
			this.TheOKButton.TabIndex = 4;
			this.TheOKButton.Text = "OK";
			this.TheOKButton.TextAlign = ContentAlignment.TopCenter;
			this.TheOKButton.UseVisualStyleBackColor = true;
			// 
			// EditConnectionForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(530, 376);
			this.Controls.Add(this.TheOKButton);
			this.Controls.Add(this.TheCancelButton);
			this.Controls.Add(this.ConnectionDataPropertyGrid);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.toolStrip1);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "EditConnectionForm";
			this.Text = "EditConnectionForm";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
