/*
 * A TypeConverter that reports property support and returns the descriptors of the passed value
 * itself, ignoring context and the attribute filter; also declares a delegate turning values into
 * serialized data.
 */
using System.ComponentModel;

namespace GALVELIA.Common
{
    public class GenericTypeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
            System.Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value);
        }
    }

    public delegate object SerializeToDataDelegate(object value, ISerializerType serializerWrapper);
}
