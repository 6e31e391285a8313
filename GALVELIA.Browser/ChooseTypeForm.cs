/*
 * Lets the user pick a type from an assembly. The list holds public, non-nested, non-generic types
 * that have a parameterless constructor. A checkbox can narrow it to types for which
 * CIP4ItemAttribute.GetAttribute returns an attribute. The list is rebuilt when the form is
 * constructed and each time the checkbox changes. After an OK result the caller reads
 * SelectedType.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GALVELIA.Common;
using GALVELIA.Item;

namespace GALVELIA.Browser
{
	public class ChooseTypeForm : Form
	{
		private readonly LoggerDelegate Logger;

		private readonly Assembly Ass;

		private ListBox TypesListBox;

		private Button button1;

		private Button button2;

		private CheckBox CIP4ItemsOnlyCheckBox;

		public Label MessageLabel;

		private IContainer components = null;

		/// <summary>
		/// Null when no item is selected, since SelectedItem is then null.
		/// </summary>
		public Type SelectedType => (Type) this.TypesListBox.SelectedItem;

		public ChooseTypeForm(Assembly ass, LoggerDelegate logger)
		{
			this.InitializeComponent();
			// Appends the assembly's file name to the label text set in InitializeComponent.
			this.MessageLabel.Text = this.MessageLabel.Text + Path.GetFileName(ass.Location);
			this.Ass = ass;
			this.Logger = logger;
			// Must run after Ass and Logger are assigned, because LoadTypes reads both.
			this.LoadTypes();
		}

		private void LoadTypes()
		{
			this.TypesListBox.Items.Clear();
			try
			{
				// GetTypes throws before the loop adds anything, so a load failure leaves the list
				// empty.
				Type[] types = this.Ass.GetTypes();
				for (int i = 0; i < types.Length; i++)
				{
					Type type = types[i];
					if (!type.IsNested && !type.IsGenericType && type.IsPublic)
					{
						ConstructorInfo constructor = type.GetConstructor(new Type[0]);
						// The attribute test is skipped when the checkbox is unchecked, but the
						// constructor test always applies.
						if ((!this.CIP4ItemsOnlyCheckBox.Checked || CIP4ItemAttribute.GetAttribute(type) != null) && constructor != null)
						{
							this.TypesListBox.Items.Add(type);
						}
					}
				}
			}
			catch (ReflectionTypeLoadException ex)
			{
				// The message of every loader exception is gathered into one string for a single
				// log entry.
				string text = string.Empty;
				Exception[] loaderExceptions = ex.LoaderExceptions;
				for (int j = 0; j < loaderExceptions.Length; j++)
				{
					Exception arg = loaderExceptions[j];
					text = text + text.Seperator(", " + Environment.NewLine) + arg.Message;
				}
				this.Logger(MajorEnum.Error, MinorEnum.ConfigurationProblem, "Error loading assembly {0}; {1}", new object[]
				{
					this.Ass.Location,
					text
				});
			}
		}

		private void TypesListBox_DoubleClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			base.Hide();
		}

		private void CIP4ItemsOnlyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.LoadTypes();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseTypeForm));
			this.TypesListBox = new ListBox();
			this.button1 = new Button();
			this.button2 = new Button();
			this.MessageLabel = new Label();
			this.CIP4ItemsOnlyCheckBox = new CheckBox();
			this.SuspendLayout();
			// 
			// TypesListBox
			// 
			this.TypesListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.TypesListBox.FormattingEnabled = true;
			this.TypesListBox.Location = new Point(2, 3);
			this.TypesListBox.Name = "TypesListBox";
			this.TypesListBox.Size = new Size(292, 225);
			this.TypesListBox.Sorted = true;
			this.TypesListBox.TabIndex = 0;
			this.TypesListBox.DoubleClick += new EventHandler(this.TypesListBox_DoubleClick);
			// 
			// button1
			// 
			this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button1.DialogResult = DialogResult.Cancel;
			this.button1.Location = new Point(208, 281);
			this.button1.Name = "button1";
			this.button1.Size = new Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Cancel";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button2.DialogResult = DialogResult.OK;
			this.button2.Location = new Point(208, 249);
			this.button2.Name = "button2";
			this.button2.Size = new Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "OK";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// MessageLabel
			// 
			this.MessageLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.MessageLabel.Location = new Point(12, 231);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new Size(168, 53);
			this.MessageLabel.TabIndex = 3;
			this.MessageLabel.Text = "Showing public classes that have \r\na parameterless constructor in ";
			// 
			// CIP4ItemsOnlyCheckBox
			// 
			this.CIP4ItemsOnlyCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.CIP4ItemsOnlyCheckBox.AutoSize = true;
			this.CIP4ItemsOnlyCheckBox.Location = new Point(15, 287);
			this.CIP4ItemsOnlyCheckBox.Name = "CIP4ItemsOnlyCheckBox";
			this.CIP4ItemsOnlyCheckBox.Size = new Size(128, 17);
			this.CIP4ItemsOnlyCheckBox.TabIndex = 4;
			this.CIP4ItemsOnlyCheckBox.Text = "GALVELIA Item classes only";
			this.CIP4ItemsOnlyCheckBox.UseVisualStyleBackColor = true;
			this.CIP4ItemsOnlyCheckBox.CheckedChanged += new EventHandler(this.CIP4ItemsOnlyCheckBox_CheckedChanged);
			// 
			// ChooseTypeForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(295, 316);
			this.Controls.Add(this.CIP4ItemsOnlyCheckBox);
			this.Controls.Add(this.MessageLabel);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.TypesListBox);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "ChooseTypeForm";
			this.Text = "Choose a Type";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
