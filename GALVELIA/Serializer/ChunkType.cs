using System.Collections.Generic;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// One stored piece of a scalable property's values; the builders add a serializer for
    /// ChunkType&lt;T&gt; to every CIP4ScalablePropertyType&lt;T&gt; they meet.
    /// </summary>
    public class ChunkType<T>
    {
        public List<T> Values { get; set; }
    }
}
