/*
 * Loads a Cassandra storage configuration XML file into memory, exposes its top-level settings as
 * typed properties for a property grid, and writes the tree back to the same file. Scalar settings
 * are read from and written to child elements of the root on every access. The keyspace, data
 * directory and seed lists are built lazily into plain Lists that editors change freely. Those
 * Lists reach the XML only when Save pushes them through their ConfigListType wrappers, so list
 * edits are lost unless Save runs after them. Save first copies an existing file to a time-stamped
 * backup and does not write if that copy fails.
 */
using System;
using System.Linq;
using Landevio;

 
namespace Landevio
{
	/// <summary>
	/// Browsable lets the configuration appear in a property grid. The Description attributes on
	/// the properties below supply the help text that grid shows.
	/// </summary>
	[System.ComponentModel.Browsable(true)]
	[global::System.ComponentModel.TypeConverter(typeof(GenericTypeConverter))]

	public class ConfigType : ConfigBaseType

	{
		/// <summary>
		/// Each list setting keeps two fields: the ConfigListType bound to the XML holder element,
		/// and a plain List copy handed to callers and editors. Both stay null until the property
		/// is first read, and Save depends on the getter having filled them.
		/// </summary>
		ConfigListType<KeySpaceType> Keyspaceslist;
		System.Collections.Generic.List<KeySpaceType> KeyspacesObjectlist;


		ConfigListType<string> DataFileDirectoriesList;
		System.Collections.Generic.List<string> DataFileDirectoriesStringList;
		
		ConfigListType<string> SeedsList;
		System.Collections.Generic.List<string> SeedsStringList;


		/// <summary>
		/// Path the tree was loaded from; Save backs up and overwrites this same file.
		/// </summary>
		private string _ConfigFile;

		/// <summary>
		/// Only checks that the file exists. A file that is not well-formed XML makes the
		/// constructor's XElement.Load throw to the caller.
		/// </summary>
		public static ConfigType LoadConfig(string configFileName)
		{
			// Throws ArgumentException rather than FileNotFoundException, the same as the
			// parameterless overload.
			if (!System.IO.File.Exists(configFileName))
				throw new ArgumentException(string.Format("The Cassandra config file does not exist - looking for {0}", configFileName));

			return new ConfigType(configFileName);

		}

		/// <summary>
		/// The default path is conf/storage-conf.xml under the CASSANDRA_HOME environment variable.
		/// An unset or empty variable is reported separately from a missing file.
		/// </summary>
		public static ConfigType LoadConfig()
		{
			string envvar = System.Environment.GetEnvironmentVariable("CASSANDRA_HOME");
			// Checked first because an empty value would make Path.Combine produce the relative
			// path conf/storage-conf.xml, resolved against the current directory, and a null value
			// would make Path.Combine throw.
			if (string.IsNullOrEmpty(envvar))
				throw new ArgumentException("Cannot find the Environment Variable CASSANDRA_HOME");


			// This is the same path ConfigFileExists computes, so a true from that method means
			// this lookup finds the file unless it is removed in between.
			string configFileName = System.IO.Path.Combine(envvar, "conf", "storage-conf.xml");
			if (!System.IO.File.Exists(configFileName))
				throw new ArgumentException(string.Format("The Cassandra config file does not exist - looking for {0}", configFileName));

			return new ConfigType(configFileName);
		}

		/// <summary>
		/// Uses the same CASSANDRA_HOME path rule as LoadConfig() but answers false instead of
		/// throwing, so a caller can test before loading.
		/// </summary>
		public static bool ConfigFileExists()
		{
			string envvar = System.Environment.GetEnvironmentVariable("CASSANDRA_HOME");
			if (String.IsNullOrEmpty(envvar)) return false;

			string configFileName = System.IO.Path.Combine(envvar, "conf", "storage-conf.xml");
			return System.IO.File.Exists(configFileName);
		}

		
		public string ConfigFileName
		{
			get
			{ 
				return _ConfigFile;
			}

			// Changing this redirects where Save makes its backup and writes.
			set
			{
				_ConfigFile = value;
			}
		}


		
		/// <summary>
		/// Top-level settings are child elements of the root, unlike keyspace and column family
		/// names, which are attributes. A missing element reads as an empty string and is created
		/// on first write.
		/// </summary>
		[System.ComponentModel.Description("The name of this cluster.  This is mainly used to prevent machines in one logical cluster from joining another.")]
		public string ClusterName
		{
			get
			{
				return ValueForElement("ClusterName");
			}
			set
			{
				SetElementValue(value, "ClusterName");
			}
		}
		
		/// <summary>
		/// A missing or empty element reads as false. Any other text must parse as a Boolean, or
		/// the getter throws.
		/// </summary>
		[System.ComponentModel.Description("Turn on to make new [non-seed] nodes automatically migrate the right data to themselves.  (If no InitialToken is specified, they will pick one such that they will get half the range of the most-loaded node.) If a node starts up without bootstrapping, it will mark itself bootstrapped so that you can't subsequently accidently bootstrap a node with data on it.  (You can reset this by wiping your data and commitlog directories.) Off by default so that new clusters and upgraders from 0.4 don't bootstrap immediately.  You should turn this on when you start adding new nodes to a cluster that already has data on it.  (If you are upgrading from 0.4, start your cluster with it off once before changing it to true. Otherwise, no data will be lost but you will incur a lot of unnecessary I/O before your cluster starts up.)")]
		public Boolean AutoBootstrap
		{
			get
			{
				return ValueForElement<Boolean>("AutoBootstrap");
			}
			set
			{
				SetElementValue(value, "AutoBootstrap");
			}
		}
		
		/// <summary>
		/// The collection editor edits the cached List returned by the getter, not the XML, so
		/// added or removed keyspaces stay in memory until Save.
		/// </summary>
		[System.ComponentModel.Editor(typeof(ReallyGenericCollectionEditor<KeySpaceType>), typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Description("Keyspaces and ColumnFamilies: A ColumnFamily is the Cassandra concept closest to a relational table.  Keyspaces are separate groups of ColumnFamilies.  Except in very unusual circumstances you will have one Keyspace per application. There is an implicit keyspace named 'system' for Cassandra internals.")]
		public System.Collections.Generic.List<KeySpaceType> Keyspaces
		{
			
			// There is no setter: the grid and collection editor change the returned List in
			// place.
			get
			{
				
				// Built once per ConfigType. Later reads return the same List object, so editor
				// changes accumulate in it.
				if (Keyspaceslist == null)
				{
					// The holder is looked up once here, while the children lambda looks Keyspaces
					// up again each time it runs. A file without a Keyspaces element therefore
					// fails with a null reference whenever that lambda is evaluated.
					Keyspaceslist = new ConfigListType<KeySpaceType>(Element.Element("Keyspaces"), // holder XElement
																 () => Element.Element("Keyspaces").Elements(),  				// these are children
																 (element) => new KeySpaceType(element), 	// generate object from element 
																 (value) => ((KeySpaceType)value).Element			// generate element from object 
															  );
					// The plain copy is what callers see. Because it is a separate List, adding or
					// removing items in it does not change Keyspaceslist until Save calls
					// ReplaceValue.
					KeyspacesObjectlist = new System.Collections.Generic.List<KeySpaceType>(Keyspaceslist);
				}
			 
				return KeyspacesObjectlist;	
				
				

			}			

		} 
		
		[System.ComponentModel.Description("Authenticator: any IAuthenticator may be used, including your own as long as it is on the classpath.  Out of the box, Cassandra provides org.apache.cassandra.auth.AllowAllAuthenticator and, org.apache.cassandra.auth.SimpleAuthenticator (SimpleAuthenticator uses access.properties and passwd.properties by default). If you don't specify an authenticator, AllowAllAuthenticator is used.")]
		public string Authenticator
		{
			get
			{
				return ValueForElement("Authenticator");
			}
			set
			{
				SetElementValue(value, "Authenticator");
			}
		}
		
		[System.ComponentModel.Description("Partitioner: any IPartitioner may be used, including your own as long as it is on the classpath.  Out of the box, Cassandra provides org.apache.cassandra.dht.RandomPartitioner, org.apache.cassandra.dht.OrderPreservingPartitioner, and org.apache.cassandra.dht.CollatingOrderPreservingPartitioner. (CollatingOPP colates according to EN,US rules, not naive byte ordering.  Use this as an example if you need locale-aware collation.) Range queries require using an order-preserving partitioner. Achtung!  Changing this parameter requires wiping your data directories, since the partitioner can modify the sstable on-disk format. ")]
		public string Partitioner
		{
			get
			{
				return ValueForElement("Partitioner");
			}
			set
			{
				SetElementValue(value, "Partitioner");
			}
		}
		
		[System.ComponentModel.Description(" If you are using an order-preserving partitioner and you know your key distribution, you can specify the token for this node to use. (Keys are sent to the node with the \"closest\" token, so distributing your tokens equally along the key distribution space will spread keys evenly across your cluster.)  This setting is only checked the first time a node is started.  This can also be useful with RandomPartitioner to force equal spacing of tokens around the hash space, especially for clusters with a small number of nodes.")]
		public string InitialToken
		{
			get
			{
				return ValueForElement("InitialToken");
			}
			set
			{
				SetElementValue(value, "InitialToken");
			}
		}

		[System.ComponentModel.Description(" Directories: Specify where Cassandra should store different data on disk.  Keep the data disks and the CommitLog disks separate for best performance")]
		public string CommitLogDirectory
		{
			get
			{
				return ValueForElement("CommitLogDirectory");
			}
			set
			{
				SetElementValue(value, "CommitLogDirectory");
			}
		}
		
		/// <summary>
		/// Uses the Windows Forms string collection editor by assembly-qualified name. Content
		/// visibility marks the list's items, rather than the property itself, for designer
		/// serialization.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", 
			typeof(System.Drawing.Design.UITypeEditor))]
	
		// list of strings
		public System.Collections.Generic.List<string> DataFileDirectories
		{
			get
			{
				
				if (DataFileDirectoriesList == null)
				{
					// Each child's text becomes one string. On the way back, each string becomes a
					// new DataFileDirectory element, so "d1" becomes
					// <DataFileDirectory>d1</DataFileDirectory>.
					DataFileDirectoriesList = new ConfigListType<string>(Element.Element("DataFileDirectories"), // holder XElement
																 () => Element.Element("DataFileDirectories").Elements(),  				// these are children
																 (element) => element.Value, 	// generate object from element - string case is trivial
																 (value) => new System.Xml.Linq.XElement("DataFileDirectory",value) 				// generate element from object 
															  );
					// Copied for the same reason as KeyspacesObjectlist: list edits stay out of
					// the XML until Save.
					DataFileDirectoriesStringList = new System.Collections.Generic.List<string>(DataFileDirectoriesList);
				}
			  
				// Returns the same cached List on every read, so string edits made by the
				// collection editor persist until Save.
				return DataFileDirectoriesStringList;			

			}			

		}
		
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("Addresses of hosts that are deemed contact points. Cassandra nodes use this list of hosts to find each other and learn the topology of the ring. You must change this if you are running multiple nodes!")]
		[System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", 
			typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Browsable(true)]
		public System.Collections.Generic.List<string> Seeds
		{
			get
			{
				// Follows the same lazy pattern as DataFileDirectories, with each seed stored as a
				// Seed child of the Seeds element. A missing Seeds element fails the same way as a
				// missing Keyspaces element.
				if (SeedsList == null)
				{
					SeedsList = new ConfigListType<string>(Element.Element("Seeds"), // holder XElement
																 () => Element.Element("Seeds").Elements(),  				// these are children
																 (element) => element.Value, 	// generate object from element - string case is trivial
																 (value) => new System.Xml.Linq.XElement("Seed",value) 				// generate element from object 
															  );
					SeedsStringList = new System.Collections.Generic.List<string>(SeedsList);
				}


				return SeedsStringList;			
			}			
		}
		
		/// <summary>
		/// Integer settings read as 0 when the element is missing or empty, so through the property
		/// 0 cannot be told apart from an unset value.
		/// </summary>
		public int RpcTimeoutInMillis
		{
			get
			{
				return ValueForElement<int>("RpcTimeoutInMillis");
			}
			set
			{
				SetElementValue(value, "RpcTimeoutInMillis");
			}
		}
		
		public int CommitLogRotationThresholdInMB
		{
			get
			{
				return ValueForElement<int>("CommitLogRotationThresholdInMB");
			}
			set
			{
				SetElementValue(value, "CommitLogRotationThresholdInMB");
			}
		}
		
		/// <summary>
		/// A missing element comes back as string.Empty rather than null.
		/// </summary>
		[System.ComponentModel.Description(" Address to bind to and tell other nodes to connect to.  You _must_ change this if you want multiple nodes to be able to communicate!   Leaving it blank leaves it up to getAddress.getLocalHost(). This will always do the Right Thing *if* the node is properly configured (hostname, name resolution, etc), and the Right Thing is to use the address associated with the hostname (it might not be).")]
		public string ListenAddress
		{
			get
			{
				return ValueForElement("ListenAddress");
			}
			set
			{
				SetElementValue(value, "ListenAddress");
			}
		}
		
		public int StoragePort
		{
			get
			{
				return ValueForElement<int>("StoragePort");
			}
			set
			{
				SetElementValue(value, "StoragePort");
			}
		}
		
		[System.ComponentModel.Description("The address to bind the Thrift RPC service to. Unlike ListenAddress above, you *can* specify 0.0.0.0 here if you want Thrift to listen on all interfaces. Leaving this blank has the same effect it does for ListenAddress, (i.e. it will be based on the configured hostname of the node).")]
		public string ThriftAddress
		{
			get
			{
				return ValueForElement("ThriftAddress");
			}
			set
			{
				SetElementValue(value, "ThriftAddress");
			}
		}
		
		[System.ComponentModel.Description("Thrift RPC port (the port clients connect to).")]
		public int ThriftPort
		{
			get
			{
				return ValueForElement<int>("ThriftPort");
			}
			set
			{
				SetElementValue(value, "ThriftPort");
			}
		}
		
		/// <summary>
		/// Read like AutoBootstrap: a missing or empty element means false.
		/// </summary>
		[System.ComponentModel.Description(" Whether or not to use a framed transport for Thrift. If this option is set to true then you must also use a framed transport on the  client-side, (framed and non-framed transports are not compatible).")]
		public Boolean ThriftFramedTransport
		{
			get
			{
				return ValueForElement<Boolean>("ThriftFramedTransport");
			}
			set
			{
				SetElementValue(value, "ThriftFramedTransport");
			}
		}
		
		[System.ComponentModel.Description("Access mode.  mmapped i/o is substantially faster, but only practical on a 64bit machine (which notably does not include EC2 \"small\" instances) or relatively small datasets.  \"auto\", the safe choice, will enable mmapping on a 64bit JVM.  Other values are \"mmap\", \"mmap_index_only\" (which may allow you to get part of the benefits of mmap on a 32bit machine by mmapping only index files) and \"standard\". (The buffer size settings that follow only apply to standard, non-mmapped i/o.)")]
		public string DiskAccessMode
		{
			get
			{
				return ValueForElement("DiskAccessMode");
			}
			set
			{
				SetElementValue(value, "DiskAccessMode");
			}
		}
		
		[System.ComponentModel.Description("Size of compacted row above which to log a warning.  (If compacted rows do not fit in memory, Cassandra will crash.  This is explained in http://wiki.apache.org/cassandra/CassandraLimitations and is scheduled to be fixed in 0.7.)")]
		public int RowWarningThresholdInMB
		{
			get
			{
				return ValueForElement<int>("RowWarningThresholdInMB");
			}
			set
			{
				SetElementValue(value, "RowWarningThresholdInMB");
			}
		}
		
		[System.ComponentModel.Description("Buffer size to use when performing contiguous column slices. Increase this to the size of the column slices you typically perform.  (Name-based queries are performed with a buffer size of  ColumnIndexSizeInKB.)")]
		public int SlicedBufferSizeInKB
		{
			get
			{
				return ValueForElement<int>("SlicedBufferSizeInKB");
			}
			set
			{
				SetElementValue(value, "SlicedBufferSizeInKB");
			}
		}
		
		[System.ComponentModel.Description("Buffer size to use when flushing memtables to disk. (Only one  memtable is ever flushed at a time.) Increase (decrease) the index buffer size relative to the data buffer if you have few (many)  columns per key.  Bigger is only better _if_ your memtables get large enough to use the space. (Check in your data directory after your app has been running long enough.)")]
		public int FlushDataBufferSizeInMB
		{
			get
			{
				return ValueForElement<int>("FlushDataBufferSizeInMB");
			}
			set
			{
				SetElementValue(value, "FlushDataBufferSizeInMB");
			}
		}
		
		[System.ComponentModel.Description("Buffer size to use when flushing memtables to disk. (Only one  memtable is ever flushed at a time.) Increase (decrease) the index buffer size relative to the data buffer if you have few (many)  columns per key.  Bigger is only better _if_ your memtables get large enough to use the space. (Check in your data directory after your app has been running long enough.)")]
		public int FlushIndexBufferSizeInMB
		{
			get
			{
				return ValueForElement<int>("FlushIndexBufferSizeInMB");
			}
			set
			{
				SetElementValue(value, "FlushIndexBufferSizeInMB");
			}
		}
		
		[System.ComponentModel.Description("Add column indexes to a row after its contents reach this size. Increase if your column values are large, or if you have a very large number of columns.  The competing causes are, Cassandra has to deserialize this much of the row to read a single column, so you want it to be small - at least if you do many partial-row reads - but all the index data is read for each access, so you don't want to generate that wastefully either.")]
		public int ColumnIndexSizeInKB
		{
			get
			{
				return ValueForElement<int>("ColumnIndexSizeInKB");
			}
			set
			{
				SetElementValue(value, "ColumnIndexSizeInKB");
			}
		}
		
		[System.ComponentModel.Description("Flush memtable after this much data has been inserted, including overwritten data.  There is one memtable per column family, and  this threshold is based solely on the amount of data stored, not actual heap memory usage (there is some overhead in indexing the columns).")]
		public int MemtableThroughputInMB
		{
			get
			{
				return ValueForElement<int>("MemtableThroughputInMB");
			}
			set
			{
				SetElementValue(value, "MemtableThroughputInMB");
			}
		}
		
		[System.ComponentModel.Description("Throughput setting for Binary Memtables.  Typically these are used for bulk load so you want them to be larger.")]
		public int BinaryMemtableThroughputInMB
		{
			get
			{
				return ValueForElement<int>("BinaryMemtableThroughputInMB");
			}
			set
			{
				SetElementValue(value, "BinaryMemtableThroughputInMB");
			}
		}
		
		/// <summary>
		/// Read as a float through Convert.ChangeType, which parses using the current culture. A
		/// missing element reads as 0.
		/// </summary>
		[System.ComponentModel.Description("Throughput setting for Binary Memtables.  Typically these are used for bulk load so you want them to be larger.")]
		public float MemtableOperationsInMillions
		{
			get
			{
				return ValueForElement<float>("MemtableOperationsInMillions");
			}
			set
			{
				SetElementValue(value, "MemtableOperationsInMillions");
			}
		}
		
		[System.ComponentModel.Description("The maximum time to leave a dirty memtable unflushed. (While any affected columnfamilies have unflushed data from a commit log segment, that segment cannot be deleted.) This needs to be large enough that it won't cause a flush storm of all your memtables flushing at once because none has hit the size or count thresholds yet.  For production, a larger value such as 1440 is recommended.")]
		public int MemtableFlushAfterMinutes
		{
			get
			{
				return ValueForElement<int>("MemtableFlushAfterMinutes");
			}
			set
			{
				SetElementValue(value, "MemtableFlushAfterMinutes");
			}
		}
		
		/// <summary>
		/// A plain integer with no range check; whatever is set is written to the element as is.
		/// </summary>
		[System.ComponentModel.Description("Unlike most systems, in Cassandra writes are faster than reads, so you can afford more of those in parallel.  A good rule of thumb is 2 concurrent reads per processor core.  Increase ConcurrentWrites to the number of clients writing at once if you enable CommitLogSync + CommitLogSyncDelay.")]
		public int ConcurrentReads
		{
			get
			{
				return ValueForElement<int>("ConcurrentReads");
			}
			set
			{
				SetElementValue(value, "ConcurrentReads");
			}
		}
		
		[System.ComponentModel.Description("Unlike most systems, in Cassandra writes are faster than reads, so you can afford more of those in parallel.  A good rule of thumb is 2 concurrent reads per processor core.  Increase ConcurrentWrites to the number of clients writing at once if you enable CommitLogSync + CommitLogSyncDelay.")]
		public int ConcurrentWrites
		{
			get
			{
				return ValueForElement<int>("ConcurrentWrites");
			}
			set
			{
				SetElementValue(value, "ConcurrentWrites");
			}
		}
		
		/// <summary>
		/// Kept as a plain string, and the mode text is written exactly as given.
		/// </summary>
		[System.ComponentModel.Description("CommitLogSync may be either \"periodic\" or \"batch\".  When in batch mode, Cassandra won't ack writes until the commit log has been fsynced to disk.  It will wait up to CommitLogSyncBatchWindowInMS milliseconds for other writes, before performing the sync. This is less necessary in Cassandra than in traditional databases since replication reduces the odds of losing data from a failure after writing the log entry but before it actually reaches the disk. So the other option is \"periodic\". where writes may be acked immediately and the CommitLog is simply synced every CommitLogSyncPeriodInMS milliseconds.")]
		public string CommitLogSync
		{
			get
			{
				return ValueForElement("CommitLogSync");
			}
			set
			{
				SetElementValue(value, "CommitLogSync");
			}
		}
		
		[System.ComponentModel.Description("Interval at which to perform syncs of the CommitLog in periodic mode. Usually the default of 10000ms is fine; increase it if your i/o load is such that syncs are taking excessively long times.")]
		public int CommitLogSyncPeriodInMS
		{
			get
			{
				return ValueForElement<int>("CommitLogSyncPeriodInMS");
			}
			set
			{
				SetElementValue(value, "CommitLogSyncPeriodInMS");
			}
		}
		
		[System.ComponentModel.Description("Delay (in milliseconds) during which additional commit log entries may be written before fsync in batch mode.  This will increase latency slightly, but can vastly improve throughput where there are many writers.  Set to zero to disable (each entry will be synced individually).  Reasonable values range from a minimal 0.1 to 10 or even more if throughput matters more than latency.")]
		public int CommitLogSyncBatchWindowInMS
		{
			get
			{
				return ValueForElement<int>("CommitLogSyncBatchWindowInMS");
			}
			set
			{
				SetElementValue(value, "CommitLogSyncBatchWindowInMS");
			}
		}
		
		/// <summary>
		/// Held as an int, so a ten-day value of 864000 seconds fits easily within its range.
		/// </summary>
		[System.ComponentModel.Description("Time to wait before garbage-collection deletion markers.  Set this to a large enough value that you are confident that the deletion marker will be propagated to all replicas by the time this many seconds has elapsed, even in the face of hardware failures.  The default value is ten days.")]
		public int GCGraceSeconds
		{
			get
			{
				return ValueForElement<int>("GCGraceSeconds");
			}
			set
			{
				SetElementValue(value, "GCGraceSeconds");
			}
		}



		/// <summary>
		/// Private so that construction goes through LoadConfig, which checks the file exists. The
		/// whole file is parsed here, and its root element becomes the tree every property edits.
		/// </summary>
		private ConfigType(string fileName) : base(System.Xml.Linq.XElement.Load(fileName))
		{
			ConfigFileName = fileName;
		}

		

		
		/// <summary>
		/// Returns true once the file has been written. Any exception, including a failed copy or
		/// write, is logged as an error and turns into false rather than propagating.
		/// </summary>
		public Boolean Save(LoggerDelegate logger) 
		{
			try
			{
				// A missing target file only logs a warning and skips the backup. Save still goes
				// on to create the file below.
				if (!System.IO.File.Exists(this.ConfigFileName)) 
				{
					logger(MajorEnum.Warning, string.Format("The Cassandra config file does not exist - looking for {0}", this.ConfigFileName));
				}  
				else
				{
					// The backup sits beside the original with the tick count appended, so
					// storage-conf.xml becomes storage-conf_Backup<ticks>.xml and repeated saves
					// keep separate copies.
					string saveto = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.ConfigFileName),
						System.IO.Path.GetFileNameWithoutExtension(this.ConfigFileName) + string.Format("_Backup{0}.xml", System.DateTime.Now.Ticks));
					// File.Copy throws if the target exists or cannot be written, and that
					// exception lands in the catch below.
					System.IO.File.Copy(this.ConfigFileName, saveto);
					// Writing goes ahead only when the backup can be seen on disk.
					if (!System.IO.File.Exists(saveto))
						
					{
						// Logs an error and returns false before touching the original file, which
						// is left unchanged.
						logger.Invoke(MajorEnum.Error, string.Format("Save not done because unable to create back of {0}", this.ConfigFileName));
						return false;
					}

				}
				
				// Reading each list property forces its getter to create the ConfigListType and
				// List fields that the ReplaceValue calls below dereference. A List count is never
				// negative, so the condition always holds.
				if (this.Keyspaces.Count >= 0 && this.DataFileDirectories.Count >= 0 && this.Seeds.Count >= 0) // THIS IS TO CAUSE LAZY EVALUATION OF LIST
				{
					// Pushes each edited List back into its XML holder through ConfigListType, so
					// keyspace, directory and seed changes are in the tree before it is
					// serialized.
					Keyspaceslist.ReplaceValue(KeyspacesObjectlist);
					DataFileDirectoriesList.ReplaceValue(DataFileDirectoriesStringList);
					SeedsList.ReplaceValue(SeedsStringList);

					// Overwrites the loaded file with the root element's text. XElement.ToString
					// omits any XML declaration, so only the element tree is written.
					System.IO.StreamWriter sw = new System.IO.StreamWriter(this.ConfigFileName);
					sw.Write(Element.ToString());
					// Close flushes the buffered text to the file before true is returned.
					sw.Close();
					return true;
				}
				else
				    return false;

			}
			 
			catch (System.Exception ex)
			{
				// The full exception text, including the stack trace, goes to the logger.
				logger(MajorEnum.Error, string.Format("Save not done - exception encoutered {0}", ex.ToString()));
				return false;

			}
		}

	}
}
