using System;
using System.Collections.Generic;
using GALVELIA.Common;
using GALVELIA.Simple;
using Plossum.CommandLine;

namespace GALVELIA.Installer
{
	/// <summary>
	/// The options that can be set when starting up GALVELIA.Installer
	/// </summary>
	[CommandLineManager(ApplicationName = "GALVELIA.Installer",
		Description = "A commandline app",
		Copyright = "Copyright 2010 Northwind Widgets Inc")]
	class OptionsType
	{
		/// <summary>
		/// if true display the help text
		/// </summary>
		[CommandLineOption(Description = "help text", Aliases = "?", Prohibits = "Confirm")]
		public bool Help;

		/// <summary>
		/// an option to control the action performed by GALVELIA.Installer
		/// </summary>
		public enum ActionEnum
		{
			/// <summary>
			/// do nothing
			/// </summary>
			None,
			/// <summary>
			/// list the installed connections and the available types of connection
			/// </summary>
			List,
			/// <summary>
			/// add or install a new connection
			/// </summary>
			Add,
			/// <summary>
			/// delete the given configuration
			/// </summary>
			Delete,
		}

		private ActionEnum _Action;
		/// <summary>
		/// an option to control the action performed by GALVELIA.Installer
		/// </summary>
		[CommandLineOption(Description = "Action to perform, \nnone - do nothing\nlist - list the currently installed connections and the available types of connection\nadd - add or install a new connection - you " + "must provide a target which indicates the type of connection you want to add or install\ndelete - deletes the given configuration\n", Aliases = "a")]
		public ActionEnum Action { get => _Action; set => _Action = value; }

		private ProviderTypesEnum _Target;
		/// <summary>
		/// the type of provider to install or add a connection for
		/// </summary>
		[CommandLineOption(Description = "The type of provider to install or add a connection for. Use /a list to see the currently available types of " + "connection", Aliases = "t")]
		public ProviderTypesEnum Target { get => _Target; set => _Target = value; }

		private string _Name;
		[CommandLineOption(Description = "The name to use to identify the connection - if you don't supply one, " + "one will be built from the connection properties", Aliases = "n")]
		public string Name { get => _Name; set => _Name = value; }

		private string _Account;
		[CommandLineOption(Description = "The accountto use when using /action Add with Cassandra or MongoDB - something like " + "exampledomain\\jane.doe", Aliases = "acc")]
		public string Account { get => _Account; set => _Account = value; }

		private string _Password;
		[CommandLineOption(Description = "The password to use when using /action Add with Cassandra or MongoDB", Aliases = "pwd")]
		public string Password { get => _Password; set => _Password = value; }

		private bool _showsensitivedata;
		/// <summary>
		/// if true sensitive data such as passwords and secret keys is displayed
		/// </summary>
		[CommandLineOption(Description = "Displays sensitive data such as passwords and secret keys", Aliases = "ssd")]
		public bool ShowSensitiveData{ get => _showsensitivedata; set => _showsensitivedata = value; }

		private bool _Confirm;
		/// <summary>
		/// if true show parameters and ask for confirmation before continuing
		/// </summary>
		[CommandLineOption(Description = "Displays the current options and asks for confirmation before continuing", Aliases = "c")]
		public bool Confirm { get => _Confirm; set => _Confirm = value; }

		private MajorEnum _LoggingLevel;
		/// <summary>
		/// control how much gets written to the log
		/// </summary>
		[CommandLineOption(Description = "Controls how much gets written to the log, Error, Warning, Information - Information being the most verbose", Aliases = "l")]
		public MajorEnum LoggingLevel { get => _LoggingLevel; set => _LoggingLevel = value; }

		/// <summary>
		/// adds a parameter to be passed to the job
		/// </summary>
		/// <param name="value">a name/value pair of the form <i>name:value</i></param>
		[CommandLineOption(Description = "The parameters to be passed to the job. Each parameters value must be in the form <name>:<value>. Where <name> is the name of a parameter and <value> is the value to be associated with the name. You can provide the same " + "name multiple times with different values. Use /a list to see the parameters required by the different connection types. If a parameter is required and you don't provide it, you will be asked for it", Aliases = "p", MaxOccurs = 100)]
		public void Parameters(string value)
		{
			// Each /p occurrence calls this once, up to the MaxOccurs limit, so repeated names
			// build a list of values.
			ParseKvp(value, ParameterValues);
		}

		private static void ParseKvp(string value, IDictionary<string, List<string>> values)
		{
			// Only the first colon splits, so "host:server:1433" gives the name "host" and the
			// value "server:1433".
			if (value.IndexOf(':') == -1) throw new ArgumentException(string.Format("The parameter value {0} is not valid - it must consist of a name seperated from a avalue by a colon character", value));
			// Names are lowered here and the dictionary also ignores case, so "Host" and "HOST"
			// end up under the same key.
			var first = value.Substring(0, value.IndexOf(':')).ToLower();
			var second = value.Substring(first.Length + 1);
			// An empty name such as ":value" is accepted; only an empty value is rejected.
			if (string.IsNullOrEmpty(second)) throw new ArgumentException(string.Format("The parameter value {0} is not valid - it must consist of a name seperated from a non-empty value by a colon character", value));
			// Duplicate names append rather than replace, keeping the order given on the command
			// line.
			if (values.ContainsKey(first)) values[first].Add(second);
			else values.Add(first, new List<string>(new[] { second }));
		}

		/// <summary>
		/// the parameters to be passed to the job
		/// </summary>
		public Dictionary<string, List<string>> ParameterValues = new Dictionary<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// ToString method
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only Action, LoggingLevel and the parameters are included; Target, Name, Account and
			// Password are left out.
			var options = string.Format("/Action {0} /LoggingLevel {1}", Action, LoggingLevel);
			foreach (var pv in ParameterValues)
			{
				// Each value is written back as its own /name "value" pair, so a name with two
				// values appears twice.
				foreach (var v in pv.Value) options += string.Format(" /{0} \"{1}\"", pv.Key, v);
			}
			return options;
		}
	}
}
