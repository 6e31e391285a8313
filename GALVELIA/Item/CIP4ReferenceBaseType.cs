/*
 * Abstract base for a reference to another object, holding the target's external ID as a string
 * and leaving its collection name and whether it has a value to subclasses.
 */
using GALVELIA.Common;

namespace GALVELIA.Item
{
    public abstract class CIP4ReferenceBaseType
    {
        private string _targetObjectHash;

        public string TargetExternalID
        {
            get { return this._targetObjectHash; }
            set { this._targetObjectHash = value; }
        }

        [CIP4Property(DontSerialize = true)]
        public abstract string TargetCollection { get; }

        [CIP4Property(DontSerialize = true)]
        public abstract bool HasValue { get; }
    }
}
