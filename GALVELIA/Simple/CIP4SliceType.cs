using System;

using GALVELIA.Common;

namespace GALVELIA.Simple
{
    /// <summary>
    /// A slice as its provider sees it, whatever its type arguments.
    /// </summary>
    public interface ICIP4SliceType
    {
        object ChildObject { get; }

        ExternalIDType ParentId { get; }

        Type ParentType { get; }

        IBooleanValue SelectionExpression { get; }
    }

    /// <summary>
    /// One child item kept inside an item of another collection (the container): the child, the
    /// container's external ID, and an expression that finds the child among the container's
    /// children. A wrapper of this type works on the container's collection, through a
    /// CIP4SliceConnectionAttribute naming the basket property.
    /// </summary>
    public class CIP4SliceType<TChild, TContainer> : ICIP4SliceType
    {
        public CIP4SliceType(TChild child, ExternalIDType parentId, IBooleanValue selectionExpression)
        {
            ChildObject = child;
            ParentId = parentId;
            SelectionExpression = selectionExpression;
        }

        public object ChildObject { get; private set; }

        public ExternalIDType ParentId { get; private set; }

        public Type ParentType { get { return typeof(TContainer); } }

        public IBooleanValue SelectionExpression { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} in {1} {2}", typeof(TChild).Name, typeof(TContainer).Name, ParentId);
        }
    }
}
