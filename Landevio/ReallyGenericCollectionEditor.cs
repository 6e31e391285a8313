using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Linq;

namespace Landevio
{
	/// <summary>
	/// The property grid's editor for a list of config items (as ConfigType.Keyspaces): a new item
	/// wraps a new element named after the list's property without its plural "s" (Keyspace).
	/// </summary>
	public class ReallyGenericCollectionEditor<T> : CollectionEditor where T : ConfigBaseType
	{
		private string _itemName = typeof(T).Name;

		public ReallyGenericCollectionEditor(Type type) : base(type)
		{
		}

		protected override Type CreateCollectionItemType()
		{
			return typeof(T);
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.PropertyDescriptor != null)
				_itemName = context.PropertyDescriptor.Name.Substring(0, context.PropertyDescriptor.Name.Length - 1);
			return base.EditValue(context, provider, value);
		}

		protected override object CreateInstance(Type itemType)
		{
			return Activator.CreateInstance(itemType, new XElement(_itemName));
		}
	}
}
