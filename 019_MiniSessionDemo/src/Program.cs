using System;
using System.Collections.Generic;

using GALVELIA;
using GALVELIA.Simple;
using GALVELIA.QueryData;
using GALVELIA.Manager.File;
using GALVELIA.Manager.MemoryCache;

namespace MiniSessionDemo
{
    /// <summary>
    /// Settings handed to each worker thread: its connection, the number it starts from, and its
    /// title.
    /// </summary>
    class ThreadContextType
    {
        public CIP4ConnectionAttribute Connection { get; set; }
        public int StartingId { get; set; }
        public string Title { get; set; }
    }

	[Item.CIP4Item( AddAllProperties = true, Collection="People" )]
	public class Person {
		#region Properties
		/// <summary>
		/// name is marked as the external ID, so each Person needs a distinct name.
		/// </summary>
		[Item.CIP4ExternalID]
		public string name { get; set; }
		public Address Address { get; set; }
		public DateTime BirthDate { get; set; }
		public List<string> Tags { get; set; }
		public string Description { get; set; }
		#endregion
	}

	[Item.CIP4Item( AddAllProperties=true )]
	public class Address {
		#region Properties
		public string Street { get; set; }
		public string City { get; set; }
		public virtual string Country { get; set; }
		#endregion
	}
}
