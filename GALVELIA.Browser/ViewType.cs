using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using GALVELIA.Item;
using GALVELIA.Simple;
using GALVELIA.Common;
using System.ComponentModel;
using System.Reflection;

namespace GALVELIA.Browser
{
/// <summary>
/// Encapsulates a given class as a GALVELIA viewable/editable entity and holds the file name of the assembly
/// that it resides in.  This class is used by the AllBrowsersForm.
/// This class can be serialized and deserialized.
/// </summary>
    [CIP4Item(AddAllProperties = true, Collection = "CIP4BrowserViews")]
	public class ViewType
	{
        #region static methods
        private static StrongWrapper<ViewType> _Wrapper = null;
        public static StrongWrapper<ViewType> Wrapper
        {
            get
            {
                // The shared wrapper is created lazily on first access and bound to the main
                // form's logger, so MainBrowserForm.TheForm must already exist. The check is not
                // locked.
                if (_Wrapper == null)
                {
                    _Wrapper = new StrongWrapper<ViewType>(MainBrowserForm.TheForm.Logger);
                    _Wrapper.GetValues = GetWrapperConnectionValues;
                }
                return _Wrapper;
            }
        }

        /// <summary>
        /// For serialization for the wrapper
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static ProviderTypesEnum GetWrapperConnectionValues(Dictionary<string, string> values)
        {
            // The per-user application data folder is created on first use. All views share the
            // single XML settings file in that folder.
            string tmp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CIP4Browser");
            if (!Directory.Exists(tmp))
                Directory.CreateDirectory(tmp);
            tmp = Path.Combine(tmp, "CIP4BrowserViews.xml");
            values.Add("XmlFileName", tmp);
            return ProviderTypesEnum.XmlFile;
        }

        private ProviderTypesEnum GetConnectionValues(Dictionary<string, string> values)
        {
			// Connection must be non-null here, or the call throws.
			foreach(PropertyInfo prop in Connection.GetType().GetProperties())
			{
				object tmp = prop.GetValue(Connection, new object[] { });
				// ProviderKind is returned separately, and ConnectionString is excluded here. Null
				// property values are skipped, so a key that is absent means the value was unset.
				if (tmp != null && prop.Name != "ProviderKind" && prop.Name != "ConnectionString")
				    values.Add(prop.Name, tmp.ToString());
			}
			return Connection.ProviderKind;
        }

        #endregion
        
        #region Member Variables
        private Assembly _CurrentAssembly;
        #endregion
        #region Non serializable
		private string lastXmlForThisView;

        [CIP4Property(DontSerialize = true)]
        [CIP4ExternalID]
        public string ExternalID
        {
            // The display string doubles as the stored key, so views with the same type, file
            // name, collection and provider collide. Editing any of those fields changes the key.
            get { return this.ToString(); }
        }
        #endregion

        #region Non Serializable Properties
        private LoggerDelegate _Logger;
        /// <summary>
        /// This is only because I need to access the loggerdelegate globally
        /// for this class.  Even though I don't serialize it, if I don't put
        /// it here I get an exception thrown while trying to serialize it
        /// because the delegate is not public or serializable
        /// (or whatever the problem was, it bombed at serialization time).
        /// </summary>
        [CIP4Property(DontSerialize = true)]
        [System.ComponentModel.Browsable(false)]
        public LoggerDelegate Logger
        {
            get { return _Logger; }
            private set { _Logger = value; }
        }
        #endregion

        #region Serialized properties
		/// <summary>
		/// Gets or sets the assembly path.
		/// </summary>
		/// <value>The assembly path.</value>
        public string AssemblyPath { get; set; }

		/// <summary>
		/// This is used by the view to determine where to retrieve and save data.
		/// </summary>
		/// <value>The connection.</value>
        [CIP4Property(SerializeTarget = true)]
        public CIP4ConnectionAttribute Connection { get; set; }

        /// <summary>
        /// //  Is this the name of a class in the assembly
        /// </summary>
        public string CurrentType { get; set; }

        /// <summary>
        /// This is used both for the value to name the collection key when being viewed AND
        /// </summary>
        /// <value>The name of the collection.</value>
        public string CollectionName { get; set; }

        /// <summary>
        /// Gets or sets the size of the batch.
        /// </summary>
        /// <value>The size of the batch.</value>
        public int BatchSize { get; set; }

		/// <summary>
		/// Gets or sets the current template.
		/// </summary>
		/// <value>The current template.</value>
		public string CurrentTemplate { get; set; }

		#endregion

		#region Constructors
		public ViewType(LoggerDelegate logger)
		{
			this.Logger = logger;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewType"/> class.
		/// </summary>
		public ViewType()
		{
            // New views default to batches of 10. The logger constructor skips this line, leaving
            // BatchSize at 0.
            BatchSize = 10;
		}

        public void SetLogger(LoggerDelegate logger)
        {
            Logger = logger;
        }
		#endregion
        #region From and assembly
        /// <summary>
        /// Assuming that <see cref="ViewType.CurrentType"/> has been set (to the
        /// name of a class), returns the <see cref="Type"/> of the current
        /// class.
        /// </summary>
        /// <returns></returns>
        public Type GetViewType()
        {
            try {
                // Types are matched by their short Name only, so the first type found wins if two
                // namespaces in the assembly share that name. Any failure, including a null
                // assembly, is logged and yields null.
                return GetViewAssembly().GetTypes().FirstOrDefault(t => t.Name == CurrentType);
            } catch (Exception ex) {
                Logger(MajorEnum.Error, MinorEnum.None, "Unable to load type {0}: {1}", this.CurrentType, ex);
                return null;
            }
        }

        public void SetViewType(Type aType)
        {
            // The type must come from this view's own assembly. Otherwise only an error is logged
            // and nothing changes.
            if (!GetViewAssembly().GetTypes().Any(t => t == aType))
                Logger(MajorEnum.Error, MinorEnum.None, "The given type ({0}) is not from the view's assembly: {1}", aType.Name, AssemblyPath);
            else
            {
                CurrentType = aType.Name;
                //  See if we can get the ExternalIDAttribute
                CIP4ItemAttribute tmpAttr = CIP4ItemAttribute.GetAttribute(aType);
                if (tmpAttr != null)
                {
                    // A type's collection name replaces any name already set. A connection
                    // attribute on the type likewise replaces Connection, while its absence keeps
                    // the old one.
                    this.CollectionName = tmpAttr.Collection;
                }
                else
                    Logger(MajorEnum.Warning, MinorEnum.None, "OK: but Given type ({0}) does not have a CIP4ItemAttribute", aType.Name);
                //  See if we can get the CS
                CIP4ConnectionAttribute tmpCS = CIP4ConnectionAttribute.GetAttribute(aType);
                if (tmpCS != null)
                    Connection = tmpCS;
            }
        }

        /// <summary>
        /// This is not support and should not be serialized.  Use with caution.  Should ONLY
        /// return values that can be serialized as described.  What other objects may not.
        /// However, it is used as a convenience for viewing and not deeply for business logic.
        /// </summary>
		[CIP4Property(DontSerialize = true)]
		public string ExternalIDPropertyName
		{
			get
			{
				Type viewType = this.GetViewType();
				if (viewType == null)
					return string.Empty;
				foreach (PropertyInfo prop in viewType.GetProperties())
				{
					// The first property carrying the external ID attribute wins. An empty string
					// means either no such property or no loadable type.
					CIP4ExternalIDAttribute atts = prop.GetCustomAttributes(false).FirstOrDefault(a => a is CIP4ExternalIDAttribute) as CIP4ExternalIDAttribute;
					if (atts != null)
						return prop.Name;
				}
				return string.Empty;
			}
		}

        /// <summary>
        /// This assumes that the assembly is created and then file name indicated by <see cref="ViewType.AssemblyPath"/>
        /// is the assembly.  Calls to <see cref="GetViewType"/> and others depend on the value of the current Assembly.
        /// If the file name of the path changes, the value of the assembly changes as well.
        /// </summary>
        /// <returns>Returns the assembly at the given <see cref="AssemblyPath"/>.</returns>
        public Assembly GetViewAssembly()
        {
            // The cached assembly is reloaded whenever its Location no longer equals AssemblyPath,
            // so changing the path switches every later type lookup. If loading fails, the error
            // is logged and the previous assembly, or null, is returned.
            if (_CurrentAssembly == null || _CurrentAssembly.Location != AssemblyPath)
            {
                try
                {
                    _CurrentAssembly = Assembly.LoadFile(AssemblyPath);
                }
                catch (Exception ex)
                {
                    Logger(MajorEnum.Error, MinorEnum.None, "Error loading assembly: {0}", ex);
                }
            }
            return _CurrentAssembly;
        }
        #endregion
        #region Strong Wrapper stuff
        [CIP4Property(DontSerialize = true)]
        public object StrongWrapper { get; private set; }

        /// <summary>
        /// Forces the current <see cref="StrongWrapper"/> to be reset and recreated.
        /// This means, based on the current settings in <see cref="Connection"/>
        /// and <see cref="CurrentType"/> that the next time action is taken
        /// against the wrapper, it will be recreated.  This is needed because
        /// changing the Connection or the CurrentType doesn't get reflected in the
        /// wrapper unless recreated.
        /// </summary>
        public void ResetStrongWrapper()
        {
            // The cached wrapper is assumed to be IDisposable; the cast throws if it is not.
            if (StrongWrapper != null)
                ((IDisposable)StrongWrapper).Dispose();
            StrongWrapper = null;
        }
        /// <summary>
        /// Returns a reference to a Strongly-typed wrapper object
        /// using the various properties in this class.
        /// </summary>
        /// <returns></returns>
        private object GetStrongWrapper()
        {
            // The wrapper is built once and reused until ResetStrongWrapper clears it. Later
            // changes to Connection, CurrentType or CollectionName have no effect until then.
            if (StrongWrapper == null)
            {
                CIP4ItemAttribute  origAttr = CIP4ItemAttribute.GetAttribute(this.GetViewType());
                // A name already set is kept; otherwise the item attribute's collection is used,
                // and the type name when the type has no attribute. The chosen name is written
                // back into this view, so it persists on the next save.
                this.CollectionName = !string.IsNullOrEmpty(CollectionName) ? CollectionName : (origAttr == null ? this.GetViewType().Name : origAttr.Collection);
                CIP4ItemAttribute tmp = new CIP4ItemAttribute()
                {
                    Collection=this.CollectionName,
					AddAllProperties = origAttr == null || origAttr.AddAllProperties,
					ActualName = origAttr == null ? this.GetViewType().Name : origAttr.ActualName,
                };

                Type template = typeof(StrongWrapper<>);
                Type[] tArgs = { this.GetViewType() };
                Type target = template.MakeGenericType(tArgs);
                // The constructor arguments must match a StrongWrapper<T> constructor taking an
                // item attribute and a logger, in that order. Otherwise CreateInstance throws.
                StrongWrapper = Activator.CreateInstance(target, new object[] { tmp, Logger });

                PropertyInfo prop = target.GetProperty("GetValues");
                // The wrapper takes its connection values from this view's Connection, not from
                // the settings file that the static Wrapper uses.
                prop.SetValue(StrongWrapper, new GetConnectionValuesDelegate(GetConnectionValues), new object[] { });
            }
            return StrongWrapper;
        }

        /// <summary>
        /// Returns the items from the underlying object using the information at hand.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetItems()
        {
            
            Type[] tArgs = { this.GetViewType() };
            Type template = typeof(StrongWrapper<>);
            Type target = template.MakeGenericType(tArgs);
            MethodInfo mInfo = target.GetMethod("GetItems", new Type[] { typeof(IBooleanValue), typeof(LoggerDelegate) });
            //  Need to convert the object to something that can be enumerated:
            //  StrongWrapper<T>.GetItems(IBooleanValue, LoggerDelegate).GetEnumerator();
            object[] args2 = { null, Logger };    //  still need a default
            //  Lots of reflection here because I don't want to have to create a 
            //  class that inherits IEnumerable and is bound to the correct class.
            //  This is done, during runtime anyway.
            Type genInterfaceIE = typeof(IEnumerable<>).MakeGenericType(tArgs);
            MethodInfo ieGetEnumerator = genInterfaceIE.GetMethod("GetEnumerator");

            Type genInterfaceIEnum = typeof(IEnumerator<>).MakeGenericType(tArgs);
            // MoveNext is declared by the non-generic IEnumerator; IEnumerator<T> declares only Current.
            MethodInfo ieMoveNext = typeof(System.Collections.IEnumerator).GetMethod("MoveNext");
            PropertyInfo ieCurrent = genInterfaceIEnum.GetProperty("Current");

            object s = mInfo.Invoke(this.GetStrongWrapper(), args2);
            object enumerable = ieGetEnumerator.Invoke(s, new object[] { });
            // Items are produced lazily, so the wrapper is only created and queried once
            // enumeration begins. The enumerator is never disposed.
            while((bool)(ieMoveNext.Invoke(enumerable, new object[] {})))
            {
                yield return ieCurrent.GetValue(enumerable, new object[] {});
            }
        }

        public void SaveItems(List<object> items)
        {
            Type[] tArgs = { this.GetViewType() };
            Type template = typeof(StrongWrapper<>);
            Type target = template.MakeGenericType(tArgs);
            MethodInfo mInfo = target.GetMethod("SaveItems", new Type[] { typeof(IEnumerable<>).MakeGenericType(tArgs), typeof(LoggerDelegate) });

            Type genList = typeof(List<>).MakeGenericType(tArgs);
            var aMethod = genList.GetMethod("Add");
            object list = Activator.CreateInstance(genList);
            foreach (object item in items)
            {
                // Each item must be an instance of the view type, or Add throws through
                // reflection.
                aMethod.Invoke(list, new object[] { item });
            }
             
            object[] args = { list, Logger };
            mInfo.Invoke(this.GetStrongWrapper(), args);
        }

        public void PurgeItems(List<object> items)
        {
            Type[] tArgs = { this.GetViewType() };
            Type template = typeof(StrongWrapper<>);
            Type target = template.MakeGenericType(tArgs);
            MethodInfo mInfo = target.GetMethod("PurgeItems", new Type[] { typeof(IEnumerable<ExternalIDType>), typeof(LoggerDelegate) });

            Type genList = typeof(List<>).MakeGenericType(tArgs);
            var aMethod = genList.GetMethod("Add");
            object list = Activator.CreateInstance(genList);
            foreach (object item in items)
            {
                aMethod.Invoke(list, new object[] { item });
            }

            object[] args = { ((StrongWrapperBase)this.GetStrongWrapper()).ExternalIdsForItems((IEnumerable<object>)list), Logger };
            mInfo.Invoke(this.GetStrongWrapper(), args);
        }

        /// <summary>
        /// Returns the object built from Xml.
        /// </summary>
        /// <param name="xmlText"></param>
        /// <returns></returns>
        public object GetObjectForXml(string xmlText)
        {
            object retval = null;
            try
            {
                Type[] tArgs = { this.GetViewType() };
                Type template = typeof(StrongWrapper<>);
                Type target = template.MakeGenericType(tArgs);
                MethodInfo mInfo = target.GetMethod("GetObjectForXml");

                // Malformed XML or a failed conversion is logged and yields null instead of
                // throwing.
                object[] args = { XElement.Parse(xmlText) };
                retval = mInfo.Invoke(this.GetStrongWrapper(), args);
                return retval;
            }
            catch (Exception ex)
            {
                Logger(MajorEnum.Information, MinorEnum.None, "because of {0} Unable to get object of type {1} for the given xml: {2}", ex.Message, this.GetViewType().Name, xmlText);
                return null;
            }
        }

        /// <summary>
        /// Returns BUILts the xml text.
        /// </summary>
        /// <param name="forObject"></param>
        /// <returns></returns>
        public string GetXmlForObject(object forObject)
        {
            object retval = null;
            try
            {
                Type[] tArgs = { this.GetViewType() };
                Type template = typeof(StrongWrapper<>);
                Type target = template.MakeGenericType(tArgs);
                MethodInfo mInfo = target.GetMethod("GetXmlForObject");

                object[] args = { forObject };
                retval = mInfo.Invoke(this.GetStrongWrapper(), args);
                // A null result from the wrapper throws here and is caught, so the method returns
                // null.
                return retval.ToString();
            }
            catch (Exception ex)
            {
                // A null forObject throws again inside this handler.
                Logger(MajorEnum.Information, MinorEnum.None, "Unable to get xml for the given object of type {0} type expected is {1} because {2}", forObject.GetType().Name, this.GetViewType().Name, ex.Message);
                return null;
            }
        }
        #endregion

        #region overridden methods
		/// <summary>
		/// Returns the provider name as it resides in the CS.
		/// </summary>
		/// <returns></returns>
		private string GetProviderName()
		{
			if (Connection != null)
				return Connection.ProviderKind.ToString();
			return String.Empty;
		}

		/// <summary>
		/// Set dirty to false, "Clean" this object for future checks.  This could come in very
		/// handy if this ViewType is queued up to be checked in with other items somehow
		/// and we wanted to know if this ViewType object itself was dirty.  I was
		/// thinking about having a component that automatically serialized check in
		/// and checked off items through a queue.  This is a simple way to check
		/// to see if the object needed saved or not.
		/// </summary>
		public void Clean()
		{
			// The current serialized form becomes the baseline that IsDirty compares against.
			this.lastXmlForThisView = Wrapper.GetXmlForObject(this);
		}

        /// <summary>
        /// Returns true if the provider's current XML is different from the last time
		/// that Clean or the constructor was called.
        /// </summary>
		[CIP4Property(DontSerialize=true)]
        public bool IsDirty
        {
            get 
			{
                // Both sides drop the first CurrentItem and the first ModifiedDate element before
                // comparing, so a change only to those values does not make the view dirty. Before
                // Clean has run, the saved XML is null and scrubs to an empty string, so any view
                // that serializes to XML reports dirty.
                return ScrubIt("CurrentItem", ScrubIt("ModifiedDate", this.lastXmlForThisView)) 
					!= ScrubIt("CurrentItem", ScrubIt("ModifiedDate", Wrapper.GetXmlForObject(this))); 
			}
        }
        /// <summary>
        /// This method is used to traverse a serialized <see cref="ViewType"/> object
        /// and return an xml document in a Linq-friendly variable that has been "scrubbed" free of a specific 
        /// named element.  This is used to check
        /// for "dirty" records without adhering to what the texts "should" contain.
        /// </summary>
		/// <param name="target">The target.</param>
		/// <param name="text">The text.</param>
        /// <returns></returns>
        private static string ScrubIt(string target, string text)
        {
            if (String.IsNullOrEmpty(text))
                return string.Empty;
            XElement xml = XElement.Parse(text);
            // Only the first matching descendant is removed and the method returns at once; a
            // second element with the same name stays in the text. Removing inside the loop is
            // harmless only because of that immediate return.
            foreach (XElement possible in xml.Descendants())
                if (possible.Name.LocalName == target)
                {
                    possible.Remove();
                    return xml.ToString();
                }

            // When no element matches, the original text is returned unparsed, while a match
            // returns re-serialized XML. Comparing the two forms directly could report a
            // difference that is only formatting.
            return text;
        }
		/// <summary>
		/// Formats this object as a string.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Without a type, the view is shown only by its assembly path.
			if (string.IsNullOrEmpty(this.CurrentType))
				return this.AssemblyPath;
			return string.Format("{0} from {1} in {2} using {3}", this.CurrentType, Path.GetFileName(this.AssemblyPath), this.CollectionName, GetProviderName());
		}
        #endregion
        //End View
	}
}
