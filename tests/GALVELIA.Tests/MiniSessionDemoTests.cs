/*
 * Runs the MiniSessionDemo program in process with a temporary folder and a thread count of 4,
 * capturing what it writes to Console. Then it checks each session's summary line and counts the
 * files written. Console.Out is restored in finally, so a failing run does not leave later output
 * redirected. The last check builds a StrongWrapper on the same folder and inspects the base type
 * of the Xml serializer it returns.
 */
using System;
using System.IO;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.Serializer;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    /// <summary>
    /// The demo run as README says: four threads on a File connection in a fresh folder.
    /// </summary>
    public class MiniSessionDemoTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("galvelia").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void FourThreadsSaveAndReadBackTheirPeopleWithEveryAddressKindThroughThe021Serializers()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The entry point is static, so the target is null; its arguments are the folder
                // and the thread count.
                typeof(MiniSessionDemo.Person).Assembly.EntryPoint.Invoke(null, new object[] { new[] { _folder, "4" } });
            }
            finally
            {
                Console.SetOut(console);
            }

            // Sorting removes the dependence on which thread prints first; after sorting,
            // Session1's line is expected second.
            string[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l).ToArray();
            Assert.Equal(4, lines.Length);
            Assert.All(lines, l => Assert.Contains(": saved 10, read back 10: ", l));
            Assert.StartsWith("Session1: saved 10, read back 10: Session1-1000 EUAddress B-1000, Session1-1001 Address London, Session1-1002 USAddress 11002,", lines[1]);
            // 4 sessions × 10 saved people = 40 xml files in the People subfolder.
            Assert.Equal(40, Directory.GetFiles(Path.Combine(_folder, "People"), "*.xml").Length);

            // The generated serializers derive from MiniSessionDemo_SerializerBaseType; MiniSessionDemo.Person.XmlSerializer's directly from SerializerBaseType.
            var wrapper = new StrongWrapper<MiniSessionDemo.Person>(new CIP4FileConnectionAttribute { BaseDirectoryPath = _folder }, (status, minor, message, paras) => LoggerResponseEnum.keepGoing);
            Assert.Equal(typeof(SerializerBaseType), wrapper.GetSerializer(SerializerKindEnum.Xml).SerializerType.BaseType);
        }
    }
}
