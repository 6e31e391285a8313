/*
 * Drives MainBrowserForm directly from xUnit tests, with no user. Each test instance makes a fresh
 * form, a temporary item folder and a unique collection name. It hooks the form's ShowModal to
 * Answer, so every dialog the form opens is filled in and accepted. Items are saved as XML the
 * view produces, and results are read back from the form's lists, XML box and log. To check that
 * views persist, a test builds a second form, which reads the views file from the XDG_CONFIG_HOME
 * folder the static constructor sets once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GALVELIA.Browser;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Browser.Tests
{
    /// <summary>
    /// The tests rely on Name, the external ID, being what ItemsList shows for each item; Count
    /// only fills the XML.
    /// </summary>
    [CIP4Item(AddAllProperties = true, Collection = "Samples")]
    public class SampleItem
    {
        [CIP4ExternalID]
        public string Name { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// MainBrowserForm's actions on views of SampleItem (this assembly) stored through File
    /// connections, each test in its own folder and collection; the dialogs are answered as a user
    /// would. The views file lives under a temporary XDG_CONFIG_HOME.
    /// </summary>
    public class BrowserTests : IDisposable
    {
        /// <summary>
        /// Runs once before any test, so every form in the run reads and writes views in one unique
        /// settings folder.
        /// </summary>
        static BrowserTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "galvelia-browser-" + Guid.NewGuid()));
            // Program's private static log field is reached through reflection and pointed at
            // StreamWriter.Null so logging writes nowhere; if the field were renamed, GetField
            // would give null and SetValue would throw.
            typeof(MainBrowserForm).Assembly.GetType("GALVELIA.Browser.Program").GetField("log", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, StreamWriter.Null);
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galvelia-items-" + Guid.NewGuid());
        /// <summary>
        /// Not readonly: the EditConnection test appends to it, so the next connection dialog
        /// Answer fills in picks a different collection.
        /// </summary>
        private string _collection = "Samples" + Guid.NewGuid().ToString("N");
        private readonly MainBrowserForm _form = new MainBrowserForm();
        /// <summary>
        /// Last dialog given to Answer, and the texts of its controls read before Answer changes
        /// anything; both stay null when no dialog was shown, which the missing-assembly test
        /// checks.
        /// </summary>
        private Form _shown;
        private string[] _shownTexts;

        public BrowserTests()
        {
            Directory.CreateDirectory(_folder);
            // Every modal dialog the form shows goes through Answer instead of being displayed.
            _form.ShowModal = Answer;
        }

        public void Dispose()
        {
            _form.Dispose();
            // Recursive delete also removes the item files the File connection wrote into the
            // folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Picks SampleItem; picks a File connection into the test's folder and collection, edited
        /// through the property grid's descriptors.
        /// </summary>
        private DialogResult Answer(Form dialog)
        {
            // Captured first, so a test can inspect any dialog, including ones neither branch
            // below handles.
            _shown = dialog;
            _shownTexts = Texts(dialog).ToArray();
            if (dialog is ChooseTypeForm)
            {
                // Single() fails the test if there isn't exactly one list box, or if SampleItem
                // isn't listed exactly once.
                ListBox types = dialog.Controls.OfType<ListBox>().Single();
                types.SelectedItem = types.Items.Cast<Type>().Single(t => t == typeof(SampleItem));
            }
            if (dialog is EditConnectionForm)
            {
                // The kind is picked by the text the combo items print, the attribute class name;
                // the property grid's object is read only after this choice.
                ToolStripComboBox kinds = dialog.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripComboBox>()).Single();
                kinds.SelectedItem = kinds.Items.Cast<object>().Single(c => c.ToString() == "CIP4FileConnectionAttribute");
                object edited = dialog.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                // Edited through TypeDescriptor, as the grid would do: Collection gets the test's
                // name, and BaseDirectoryPath is set on the nested Connection object through its
                // converter's descriptors.
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(edited);
                properties["Collection"].SetValue(edited, _collection);
                object connection = properties["Connection"].GetValue(edited);
                properties["Connection"].Converter.GetProperties(connection)["BaseDirectoryPath"].SetValue(connection, _folder);
            }
            // OK accepts every dialog, the assembly properties form included.
            return DialogResult.OK;
        }

        private static IEnumerable<string> Texts(Control control)
        {
            // Depth-first: each child's descendants' texts come before the child's own text; the
            // root control's own Text is left out.
            return control.Controls.Cast<Control>().SelectMany(c => Texts(c).Concat(new[] { c.Text }));
        }

        /// <summary>
        /// Adds a view and selects it, as a user would.
        /// </summary>
        private ViewType AddView()
        {
            // Only the assembly path is passed; the type and the connection come from the dialogs
            // Answer fills in.
            ViewType view = _form.AddView(typeof(SampleItem).Assembly.Location);
            _form.ViewsList.SelectedItem = view;
            return view;
        }

        private ViewType Reopened(ViewType view)
        {
            // A form built from scratch reads back the stored views; views are matched by
            // ToString, and null means none was stored under that text.
            using (MainBrowserForm reopened = new MainBrowserForm())
                return reopened.ViewsList.Items.Cast<ViewType>().SingleOrDefault(v => v.ToString() == view.ToString());
        }

        private void SaveItems(ViewType view, params string[] names)
        {
            foreach (string name in names)
                _form.SaveItem(view, view.GetXmlForObject(new SampleItem { Name = name, Count = 1 }));
        }

        private string[] Shown()
        {
            // Sorted display texts, so assertions don't depend on the order the store returns
            // items.
            return _form.ItemsList.Items.Cast<object>().Select(_form.ItemsList.GetItemText).OrderBy(n => n).ToArray();
        }

        private bool Logged(MajorEnum status)
        {
            // Matches log entries containing " - " + status + ".", for example " - Error." for
            // MajorEnum.Error.
            return _form.LogList.Items.Cast<object>().Any(e => e.ToString().Contains(" - " + status + "."));
        }

        [Fact]
        public void AddView_TakesTheTypeAndFileConnection_AndComesBackOnReopen()
        {
            ViewType view = AddView();

            Assert.Equal("SampleItem", view.CurrentType);
            Assert.Equal(_collection, view.CollectionName);
            Assert.Contains(view, _form.ViewsList.Items.Cast<ViewType>());
            ViewType reopened = Reopened(view);
            // The reopened view must rebuild a File connection with the folder Answer set, so the
            // connection's settings were stored and not only the view.
            Assert.Equal(_folder, Assert.IsType<CIP4FileConnectionAttribute>(reopened.Connection).BaseDirectoryPath);
            Assert.Equal(typeof(SampleItem).Assembly.Location, reopened.AssemblyPath);
        }

        [Fact]
        public void Items_AreSavedListedByExternalIdAndShownAsXml()
        {
            ViewType view = AddView();
            SaveItems(view, "a", "b");

            Assert.Equal(new[] { "a", "b" }, Shown());
            _form.ItemsList.SelectedIndex = 0;
            // The selected item's XML holds its name as element text, for example ">a<" for item
            // a.
            Assert.Contains(">" + _form.ItemsList.GetItemText(_form.ItemsList.SelectedItem) + "<", _form.XmlBox.Text);
        }

        [Fact]
        public void Item_ChangedThroughItsXml_IsSaved_AndBadXmlIsLoggedNotSaved()
        {
            ViewType view = AddView();
            SaveItems(view, "a");
            _form.ItemsList.SelectedIndex = 0;

            // Changing a to c in the XML saves an item under the new external ID c while a stays,
            // so the list becomes a, c.
            _form.SaveItem(view, _form.XmlBox.Text.Replace(">a<", ">c<"));
            // Unparsable XML must add no item; the log check below only asks for some Information
            // entry.
            _form.SaveItem(view, "<broken");

            Assert.Equal(new[] { "a", "c" }, Shown());
            Assert.True(Logged(MajorEnum.Information));
        }

        [Fact]
        public void DeleteItem_PurgesOnlyThatItem()
        {
            ViewType view = AddView();
            SaveItems(view, "a", "b");

            // DeleteItem takes the list entry itself, so the entry is found by its display text.
            _form.DeleteItem(view, _form.ItemsList.Items.Cast<object>().First(i => _form.ItemsList.GetItemText(i) == "a"));

            Assert.Equal(new[] { "b" }, Shown());
        }

        [Fact]
        public void EditConnection_StoresTheViewUnderItsNewKeyOnly_AndRemoveViewDeletesIt()
        {
            ViewType view = AddView();
            ViewType before = Reopened(view);
            string oldKey = view.ToString();

            // Answer reads _collection when EditConnection shows the dialog again, so the view's
            // collection, and with it its ToString, changes.
            _collection += "2";
            _form.EditConnection(view);

            // before shows the view was stored under the old text; afterwards a fresh form must
            // find it only under the new one.
            Assert.NotNull(before);
            Assert.NotEqual(oldKey, view.ToString());
            Assert.NotNull(Reopened(view));
            using (MainBrowserForm reopened = new MainBrowserForm())
                Assert.DoesNotContain(reopened.ViewsList.Items.Cast<ViewType>(), v => v.ToString() == oldKey);
            // Removing must delete the stored copy as well, so a fresh form no longer finds it.
            _form.RemoveView(view);
            Assert.Null(Reopened(view));
        }

        [Fact]
        public void SaveDirtyViews_StoresChangedViews()
        {
            ViewType view = AddView();
            // The test expects this change to mark the view dirty, and SaveDirtyViews to store it
            // and clear the flag.
            view.BatchSize = 25;

            _form.SaveDirtyViews();

            Assert.False(view.IsDirty);
            Assert.Equal(25, Reopened(view).BatchSize);
        }

        [Fact]
        public void Views_AreSerializedByTheReadyMadeXmlAssembly()
        {
            // The XML serializer type must live in an assembly that also holds the generated
            // serializer for CIP4ConnectionItemType, looked up by full name.
            Assembly serializers = ViewType.Wrapper.GetSerializer(SerializerKindEnum.Xml).SerializerType.Assembly;

            Assert.NotNull(serializers.GetType("GALVELIA.Serializer.CIP4ConnectionItemType_Serializer"));
        }

        [Fact]
        public void AssemblyProperties_ShowTheViewsAssembly()
        {
            ViewType view = AddView();

            _form.ShowAssemblyProperties(view);

            Assembly assembly = typeof(SampleItem).Assembly;
            // The dialog is caught by Answer, and its control texts must include the assembly's
            // full name and file name.
            Assert.IsType<AssemblyPropertiesForm>(_shown);
            Assert.Contains(assembly.FullName, _shownTexts);
            Assert.Contains(Path.GetFileName(assembly.Location), _shownTexts);
        }

        [Fact]
        public void ViewOfAMissingAssembly_IsLoggedInsteadOfCrashing()
        {
            // The DLL path doesn't exist in the fresh folder; the logger is attached by hand
            // because the view isn't made through AddView.
            ViewType view = new ViewType { AssemblyPath = Path.Combine(_folder, "missing.dll"), CurrentType = "SampleItem" };
            view.SetLogger(_form.Logger);

            _form.ShowItems(view);
            _form.ShowAssemblyProperties(view);

            // Both calls must log an Error, fill no items and open no dialog, so _shown stays
            // null.
            Assert.Empty(_form.ItemsList.Items);
            Assert.Null(_shown);
            Assert.True(Logged(MajorEnum.Error));
        }
    }
}
