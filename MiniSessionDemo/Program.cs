/*
 * Runs a small multithreaded round trip through a GALVELIA file store. Main starts the given
 * number of threads, and every thread shares one file connection over a single folder but has its
 * own starting id and title. Each thread, in Run, builds ten Person items, saves them through its
 * own StrongWrapper, reads items back and keeps the ones tagged with its title. It then prints
 * what it got. Main joins every thread before it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using GALVELIA;
using GALVELIA.Simple;
using GALVELIA.Common;
using Item = GALVELIA.Item;

namespace MiniSessionDemo
{
    /// <summary>
    /// Settings handed to each worker thread: its connection, the number it starts from, and its
    /// title.
    /// </summary>
    class ThreadContextType
    {
        public CIP4ConnectionAttribute Connection { get; set; }
        /// <summary>
        /// Set to the thread index times 1000, so thread 2 uses ids 2000 to 2009, and threads' ids
        /// never meet while each uses ten.
        /// </summary>
        public int StartingId { get; set; }
        /// <summary>
        /// Goes into each person's name, Tags and Description; the Tags copy is what Run filters on
        /// when reading back.
        /// </summary>
        public string Title { get; set; }
    }

    class Program
    {
        /// <summary>
        /// MiniSessionDemo [folder [threads]]: each thread saves ten people on one File connection
        /// in folder and reads them back.
        /// </summary>
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "MiniSessionDemo");
            // int.Parse throws when a second argument is given that is not a number.
            int threads = args.Length > 1 ? int.Parse(args[1]) : 4;
            Directory.CreateDirectory(folder);
            // This one connection object goes to every thread, and each thread wraps it in its own
            // StrongWrapper.
            CIP4ConnectionAttribute connection = new CIP4FileConnectionAttribute { BaseDirectoryPath = folder };
            List<Thread> workers = Enumerable.Range(0, threads).Select(i => new Thread(Run)).ToList();
            for (int i = 0; i < threads; i++)
                workers[i].Start(new ThreadContextType { Connection = connection, StartingId = i * 1000, Title = "Session" + i });
            workers.ForEach(w => w.Join());
        }

        static void Run(object state)
        {
            ThreadContextType context = (ThreadContextType)state;
            StrongWrapper<Person> wrapper = new StrongWrapper<Person>(context.Connection, Globals.DefaultLogger);
            // The address kind follows id % 3: 1002 gives a USAddress with Zip 11002, 1000 an
            // EUAddress with PostCode B-1000, and 1001 a plain London Address.
            List<Person> people = Enumerable.Range(context.StartingId, 10).Select(id => new Person
            {
                name = context.Title + "-" + id,
                Address = id % 3 == 0 ? new USAddress { Street = id + " Main Street", City = "Springfield", Country = "US", Zip = 10000 + id }
                    : id % 3 == 1 ? new EUAddress { Street = id + " Rue Haute", City = "Brussels", Country = "BE", PostCode = "B-" + id }
                    : new Address { Street = id + " High Street", City = "London", Country = "UK" },
                BirthDate = new DateTime(1970, 1, 1).AddDays(id),
                Tags = new List<string> { context.Title },
                Description = "saved by " + context.Title
            }).ToList();
            wrapper.SaveItems(people);
            // Other threads save to the same folder, so the Tags filter keeps only the people this
            // thread tagged.
            List<Person> read = wrapper.GetItems(null).Where(p => p.Tags.Contains(context.Title)).ToList();
            // For each person it prints the type name, then Zip, PostCode or, for a plain Address,
            // the city.
            Console.WriteLine("{0}: saved {1}, read back {2}: {3}", context.Title, people.Count, read.Count,
                string.Join(", ", read.OrderBy(p => p.name).Select(p => p.name + " " + p.Address.GetType().Name + " " + (p.Address is USAddress ? ((USAddress)p.Address).Zip.ToString() : p.Address is EUAddress ? ((EUAddress)p.Address).PostCode : p.Address.City))));
        }
    }

	/// <summary>
	/// Person items go to the collection named People.
	/// </summary>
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

	public class USAddress : Address {
		public int Zip { get; set; }
	}

	public class EUAddress : Address {
		public string PostCode { get; set; }
	}
}
