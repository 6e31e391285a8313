using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GALVELIA.Common;

namespace GALVELIA.Browser
{
	/// <summary>
	/// The main window: the saved views, the selected view's items, the selected item as XML and
	/// the log. Each action takes the view it works on, so the buttons only pick the selected one.
	/// </summary>
	public class MainBrowserForm : Form
	{
		public static MainBrowserForm TheForm;

		/// <summary>
		/// Shows a dialog modally; tests answer the dialogs through it.
		/// </summary>
		public Func<Form, DialogResult> ShowModal = form => form.ShowDialog();

		public readonly ListBox ViewsList = new ListBox { Dock = DockStyle.Left, Width = 320 };
		public readonly ListBox ItemsList = new ListBox { Dock = DockStyle.Left, Width = 200 };
		public readonly TextBox XmlBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both };
		public readonly ListBox LogList = new ListBox { Dock = DockStyle.Bottom, Height = 120, HorizontalScrollbar = true };

		public MainBrowserForm()
		{
			TheForm = this;
			this.Text = "GALVELIA Browser";
			this.ClientSize = new Size(960, 560);
			ToolStrip tools = new ToolStrip();
			tools.Items.Add("Add view", null, (s, e) => { using (OpenFileDialog open = new OpenFileDialog { Filter = "Assemblies|*.dll;*.exe" }) if (open.ShowDialog() == DialogResult.OK) AddView(open.FileName); });
			tools.Items.Add("Edit connection", null, (s, e) => OnSelectedView(EditConnection));
			tools.Items.Add("Remove view", null, (s, e) => OnSelectedView(RemoveView));
			tools.Items.Add("Assembly properties", null, (s, e) => OnSelectedView(ShowAssemblyProperties));
			tools.Items.Add("Save item", null, (s, e) => OnSelectedView(v => SaveItem(v, XmlBox.Text)));
			tools.Items.Add("Delete item", null, (s, e) => OnSelectedView(v => DeleteItem(v, ItemsList.SelectedItem)));
			this.Controls.AddRange(new Control[] { XmlBox, ItemsList, ViewsList, LogList, tools });
			ViewsList.SelectedIndexChanged += (s, e) => OnSelectedView(ShowItems);
			ItemsList.SelectedIndexChanged += (s, e) => OnSelectedView(v => XmlBox.Text = ItemsList.SelectedItem == null ? string.Empty : v.GetXmlForObject(ItemsList.SelectedItem));
			LogList.DoubleClick += (s, e) => ShowLogEntry(LogList.SelectedItem as ListBoxLogEntryType);
			this.FormClosing += (s, e) => SaveDirtyViews();
			foreach (ViewType view in ViewType.Wrapper.GetItems(null))
			{
				view.SetLogger(Logger);
				view.Clean();
				ViewsList.Items.Add(view);
			}
		}

		public LoggerResponseEnum Logger(MajorEnum status, MinorEnum minorStatus, string message, params object[] paras)
		{
			ListBoxLogEntryType entry = new ListBoxLogEntryType { Status = status, MinorStatus = minorStatus, Message = message, Paras = paras ?? new object[0], DeliveryTime = DateTime.Now };
			if (LogList.InvokeRequired)
				LogList.BeginInvoke((Action)(() => LogList.Items.Add(entry)));
			else
				LogList.Items.Add(entry);
			Program.WriteLog(status, entry.ToString());
			return entry.Response;
		}

		private void OnSelectedView(Action<ViewType> action)
		{
			if (ViewsList.SelectedItem is ViewType view)
				action(view);
		}

		/// <summary>
		/// The type is chosen from the assembly; without a connection on the type, the connection is
		/// asked for next. Null when no type is chosen.
		/// </summary>
		public ViewType AddView(string assemblyPath)
		{
			Type type;
			using (ChooseTypeForm choose = new ChooseTypeForm(Assembly.LoadFile(assemblyPath), Logger))
				type = ShowModal(choose) == DialogResult.OK ? choose.SelectedType : null;
			if (type == null)
				return null;
			ViewType view = new ViewType { AssemblyPath = assemblyPath };
			view.SetLogger(Logger);
			view.SetViewType(type);
			if (view.Connection == null)
				using (EditConnectionForm edit = new EditConnectionForm(view))
					ShowModal(edit);
			ViewType.Wrapper.SaveItems(new[] { view });
			view.Clean();
			ViewsList.Items.Add(view);
			return view;
		}

		/// <summary>
		/// A view is stored under its text, which holds its collection and provider, so an edited
		/// view is stored anew under its new key.
		/// </summary>
		public void EditConnection(ViewType view)
		{
			List<ExternalIDType> oldIds = ViewType.Wrapper.ExternalIdsForItems(new[] { view }).ToList();
			using (EditConnectionForm edit = new EditConnectionForm(view))
				ShowModal(edit);
			view.ResetStrongWrapper();
			if (view.IsDirty)
			{
				ViewType.Wrapper.PurgeItems(oldIds);
				ViewType.Wrapper.SaveItems(new[] { view });
				view.Clean();
				ViewsList.Items[ViewsList.Items.IndexOf(view)] = view;
			}
		}

		public void RemoveView(ViewType view)
		{
			ViewType.Wrapper.PurgeItems(ViewType.Wrapper.ExternalIdsForItems(new[] { view }));
			ViewsList.Items.Remove(view);
		}

		public void ShowAssemblyProperties(ViewType view)
		{
			Assembly assembly = view.GetViewAssembly();
			if (assembly != null)
				using (AssemblyPropertiesForm properties = new AssemblyPropertiesForm(assembly, Logger))
					ShowModal(properties);
		}

		/// <summary>
		/// Each item is shown by its external ID property. A view whose type cannot be loaded shows
		/// nothing; GetViewType has logged why.
		/// </summary>
		public void ShowItems(ViewType view)
		{
			ItemsList.Items.Clear();
			XmlBox.Text = string.Empty;
			if (view.GetViewType() == null)
				return;
			ItemsList.DisplayMember = view.ExternalIDPropertyName;
			ItemsList.Items.AddRange(view.GetItems().ToArray());
		}

		/// <summary>
		/// XML that does not give an item is logged by GetObjectForXml and nothing is saved.
		/// </summary>
		public void SaveItem(ViewType view, string xml)
		{
			object item = view.GetObjectForXml(xml);
			if (item == null)
				return;
			view.SaveItems(new List<object> { item });
			ShowItems(view);
		}

		public void DeleteItem(ViewType view, object item)
		{
			if (item == null)
				return;
			view.PurgeItems(new List<object> { item });
			ShowItems(view);
		}

		private static void ShowLogEntry(ListBoxLogEntryType entry)
		{
			if (entry == null)
				return;
			try
			{
				MessageBox.Show(entry.ToLongString());
			}
			catch (FormatException)
			{
				MessageBox.Show(entry.ToString());
			}
		}

		public void SaveDirtyViews()
		{
			List<ViewType> dirty = ViewsList.Items.Cast<ViewType>().Where(v => v.IsDirty).ToList();
			if (dirty.Count == 0)
				return;
			ViewType.Wrapper.SaveItems(dirty);
			dirty.ForEach(v => v.Clean());
		}
	}
}
