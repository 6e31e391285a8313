/*
 * Holds a reference to an item of type TTargetType by its external ID and resolves the item lazily
 * through the wrapper registered for that type's collection. TargetCollection comes from the item
 * attribute on TTargetType, and Target finds the wrapper by label in StrongWrapperBase.Wrappers.
 * Reads reuse the cached _target while its external ID still matches TargetExternalID and
 * otherwise fetch the item again. Setting Target records the new item's external ID alongside the
 * cached object. With no registered wrapper, reads return null and writes only log an error.
 */
#region using

using System.Linq;

#endregion

namespace GALVELIA.Simple
{
    /// <summary>
    ///	A reference to an item from CIP4Schema
    /// </summary>    
    public class CIP4ReferenceType<TTargetType> : Item.CIP4ReferenceBaseType
    where TTargetType:class
    {
        /// <summary>
        /// Not stored; it is read from the attribute on TTargetType each time.
        /// </summary>
        [Item.CIP4Property(DontSerialize = true)]
        public override string TargetCollection
        {
            get
            {
                Item.CIP4ItemAttribute CIP4ItemAttribute = Item.CIP4ItemAttribute.GetAttribute(typeof(TTargetType));
                return CIP4ItemAttribute.Collection;
            }
        }
        /// <summary>
        /// Holds the last resolved or assigned target; it is returned only while its external ID
        /// equals TargetExternalID.
        /// </summary>
        TTargetType _target = null;
        [Item.CIP4Property(DontSerialize = true)]
        public override bool HasValue
        {
            // Because || short-circuits, Target is consulted only when TargetExternalID is null or
            // empty.
            get { return !string.IsNullOrEmpty(TargetExternalID) || (Target != null); }
        }
        [Item.CIP4Property(DontSerialize = true)]
        public TTargetType Target
        {
            get
            {
                if (StrongWrapperBase.Wrappers.ContainsKey(StrongWrapperBase.GetWrapperLabel<TTargetType>(TargetCollection)))
                {
                    StrongWrapper<TTargetType> wrapper = (StrongWrapper<TTargetType>)StrongWrapperBase.Wrappers[StrongWrapperBase.GetWrapperLabel<TTargetType>(TargetCollection)];
                    // Comparing the cached object's ID string with TargetExternalID means a
                    // changed TargetExternalID forces a fresh lookup instead of returning the old
                    // object.
                    if (_target != null && wrapper.GetSerializer(Common.SerializerKindEnum.Default).GetExternalID(_target).ToString() == TargetExternalID)
                    {
                        return _target;
                    }
                    else
                    {
                        // TargetExternalID is kept in escaped string form, so it is turned back
                        // into an ExternalIDType before the lookup; whatever the wrapper returns
                        // replaces the cache.
                        _target = wrapper.GetViaExternalID(Common.ExternalIDType.ExternalIDFromEscapedString(TargetExternalID), Common.Globals.DefaultLogger);
                        return _target;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (StrongWrapperBase.Wrappers.ContainsKey(StrongWrapperBase.GetWrapperLabel<TTargetType>(TargetCollection)))
                {
                    StrongWrapper<TTargetType> wrapper = (StrongWrapper<TTargetType>)StrongWrapperBase.Wrappers[StrongWrapperBase.GetWrapperLabel<TTargetType>(TargetCollection)];
                    // The ID is stored in the serializer's string form, the same form the getter
                    // compares against.
                    TargetExternalID = wrapper.GetSerializer(Common.SerializerKindEnum.Default).GetExternalID(value).ToString();
                    _target = value;
                }
                else
                {
                    // The assignment is dropped here: neither TargetExternalID nor _target
                    // changes.
                    Common.Globals.LoggerWrapper(Common.MajorEnum.Error, Common.MinorEnum.Configuration, "No wrapper has been allocated for the target collection {0} so the reference cannot be set", new object[] { TargetCollection }, Common.Globals.DefaultLogger);
                }
            }
        }

    }
}
