// Stand-in for the Plossum.CommandLine library (not served on NuGet), written from the callers in
// GALVELIA.Installer: options are the fields, properties and one-argument methods of an options
// object marked [CommandLineOption]; the program's arguments are parsed into them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Plossum.CommandLine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandLineManagerAttribute : Attribute
    {
        public string ApplicationName { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
    }

    /// <summary>
    /// Names an option by its member's name and its Aliases (separated by spaces or commas).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class CommandLineOptionAttribute : Attribute
    {
        public string Description { get; set; }
        public string Aliases { get; set; }
        /// <summary>Names of options that may not be given together with this one.</summary>
        public string Prohibits { get; set; }
        public int MaxOccurs { get; set; } = 1;
    }

    public class ErrorInfo
    {
        public ErrorInfo(string message) { Message = message; }
        public string Message { get; }
        public override string ToString() { return Message; }
    }

    internal class OptionInfo
    {
        public MemberInfo Member;
        public CommandLineOptionAttribute Attribute;
        public string[] Names;
        public int Count;

        public Type ValueType
        {
            get
            {
                if (Member is FieldInfo f) return f.FieldType;
                if (Member is PropertyInfo p) return p.PropertyType;
                return typeof(string);
            }
        }

        public void Set(object target, object value)
        {
            if (Member is FieldInfo f) f.SetValue(target, value);
            else if (Member is PropertyInfo p) p.SetValue(target, value, null);
            else ((MethodInfo)Member).Invoke(target, new[] { value });
        }
    }

    public class CommandLineParser
    {
        private readonly object _options;
        private readonly List<OptionInfo> _optionInfos;
        private readonly List<ErrorInfo> _errors = new List<ErrorInfo>();

        public CommandLineParser(object options)
        {
            _options = options;
            _optionInfos = options.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => new OptionInfo { Member = m, Attribute = (CommandLineOptionAttribute)m.GetCustomAttribute(typeof(CommandLineOptionAttribute)) })
                .Where(o => o.Attribute != null).ToList();
            foreach (OptionInfo o in _optionInfos)
                o.Names = new[] { o.Member.Name }.Concat(Split(o.Attribute.Aliases)).ToArray();
            UsageInfo = new UsageInfo(options.GetType(), _optionInfos);
        }

        public UsageInfo UsageInfo { get; }

        public bool HasErrors { get { return _errors.Count > 0; } }

        public IEnumerable<ErrorInfo> Errors { get { return _errors; } }

        /// <summary>The arguments that are not options.</summary>
        public List<string> RemainingArguments { get; } = new List<string>();

        /// <summary>
        /// Parses the program's arguments: /name or -name, its value after ':' or '=' or as the
        /// next argument; a bool option alone means true, with a + or - suffix true or false.
        /// </summary>
        public void Parse()
        {
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                {
                    RemainingArguments.Add(arg);
                    continue;
                }
                string name = arg.Substring(1);
                string value = null;
                int split = name.IndexOfAny(new[] { ':', '=' });
                if (split >= 0)
                {
                    value = name.Substring(split + 1);
                    name = name.Substring(0, split);
                }
                OptionInfo option = Find(name);
                if (option == null && value == null && (name.EndsWith("+") || name.EndsWith("-")))
                {
                    value = name.EndsWith("+") ? "true" : "false";
                    option = Find(name = name.Substring(0, name.Length - 1));
                }
                if (option == null)
                {
                    _errors.Add(new ErrorInfo(string.Format("Unknown option \"{0}\"", name)));
                    continue;
                }
                if (++option.Count > option.Attribute.MaxOccurs)
                {
                    _errors.Add(new ErrorInfo(string.Format("Option \"{0}\" may be given at most {1} time(s)", name, option.Attribute.MaxOccurs)));
                    continue;
                }
                if (value == null && option.ValueType == typeof(bool))
                    value = "true";
                else if (value == null && i + 1 < args.Length)
                    value = args[++i];
                if (value == null)
                {
                    _errors.Add(new ErrorInfo(string.Format("Option \"{0}\" needs a value", name)));
                    continue;
                }
                try
                {
                    Type type = option.ValueType;
                    option.Set(_options, type.IsEnum ? Enum.Parse(type, value, true) : type == typeof(string) ? value : Convert.ChangeType(value, type));
                }
                catch (Exception x)
                {
                    Exception inner = x is TargetInvocationException && x.InnerException != null ? x.InnerException : x;
                    _errors.Add(new ErrorInfo(string.Format("Invalid value \"{0}\" for option \"{1}\": {2}", value, name, inner.Message)));
                }
            }
            foreach (OptionInfo option in _optionInfos.Where(o => o.Count > 0))
                foreach (string prohibited in Split(option.Attribute.Prohibits))
                    if (Find(prohibited)?.Count > 0)
                        _errors.Add(new ErrorInfo(string.Format("Option \"{0}\" cannot be given together with \"{1}\"", option.Member.Name, prohibited)));
        }

        private OptionInfo Find(string name)
        {
            return _optionInfos.FirstOrDefault(o => o.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
        }

        internal static string[] Split(string names)
        {
            return (names ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class UsageInfo
    {
        private readonly CommandLineManagerAttribute _manager;
        private readonly List<OptionInfo> _optionInfos;

        internal UsageInfo(Type optionsType, List<OptionInfo> optionInfos)
        {
            _manager = (CommandLineManagerAttribute)optionsType.GetCustomAttribute(typeof(CommandLineManagerAttribute)) ?? new CommandLineManagerAttribute();
            _optionInfos = optionInfos;
        }

        /// <summary>The application's name, copyright and description.</summary>
        public string GetHeaderAsString(int width)
        {
            return Wrap(string.Join("\n", new[] { _manager.ApplicationName, _manager.Copyright, _manager.Description }.Where(s => !string.IsNullOrEmpty(s))), width, "");
        }

        /// <summary>Each option with its aliases, then its description indented.</summary>
        public string GetOptionsAsString(int width)
        {
            StringBuilder text = new StringBuilder("Options:\n");
            foreach (OptionInfo o in _optionInfos)
            {
                text.AppendLine(string.Join(", ", o.Names.Select(n => "/" + n)));
                text.AppendLine(Wrap(o.Attribute.Description ?? string.Empty, width, "    "));
            }
            return text.ToString();
        }

        private static string Wrap(string text, int width, string indent)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = indent;
                foreach (string word in paragraph.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Length > indent.Length && line.Length + 1 + word.Length > width)
                    {
                        lines.Add(line);
                        line = indent;
                    }
                    line += (line.Length > indent.Length ? " " : "") + word;
                }
                lines.Add(line);
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
