using System;
using System.IO;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

// Every subject, chart and channel is listed in CPSCore.ObjTracker's process-wide lists, which take no lock.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CPSCore.Tests
{
    /// <summary>
    /// Sets up files, profile and serializers the way the program's Global does (there with a DefaultFileSystem,
    /// whose native file-attribute calls need Windows; here with the in-memory one): a
    /// UserProfileManager with a default config, a Serialization over the common data folder (which places the
    /// shipped schemas there) and the 014 serializers registered by kind.
    /// </summary>
    public sealed class Fixture
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cpscore-tests");
        public readonly MemoryFileSystem FileSystem = new MemoryFileSystem();
        public readonly Serialization Serialization;
        public readonly IConfig Config;

        public Fixture()
        {
            string common = Path.Combine(Dir, "common");

            string config = "<?xml version=\"1.0\" encoding=\"utf-8\"?><config version=\"1.0\">" +
                "<node name=\"ui-flags\"><node name=\"language\" type=\"String\">en</node></node>" +
                "<node name=\"folders\"><node name=\"subjects\"><node name=\"CPSpro2010\" type=\"Path\">" + Path.Combine(Dir, "subjects") + "</node></node></node>" +
                "<node name=\"infotypes\">" + InfoType("string") + InfoType("list", "list") + InfoType("ssnType") + InfoType("date") + InfoType("sexType") + "</node>" +
                "</config>";
            var profiles = new UserProfileManager(FileSystem, Path.Combine(Dir, "profiles"), "en",
                () => new MemoryStream(Encoding.UTF8.GetBytes(config)), null);
            Config = profiles.CurrentProfile.Config;

            Serialization = new Serialization(common, profiles, FileSystem);
            Serialization.Register(typeof(Subject), SerializerKind.Legacy, typeof(CPSCore.IO.Subject.LegacySerializer));
            Serialization.Register(typeof(Subject), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Subject.XMLSerializer));
            Serialization.Register(typeof(Chart), SerializerKind.Legacy, typeof(CPSCore.IO.Chart.LegacySerializer));
            Serialization.Register(typeof(Chart), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Chart.XMLSerializer));
            Serialization.Register(typeof(Chart), SerializerKind.DACA, typeof(CPSCore.IO.Chart.DACASerializer));
            Serialization.Register(typeof(Chart), SerializerKind.Llm, typeof(CPSCore.IO.Chart.LlmSerializer));
        }

        private static string InfoType(string name, string baseType = "string") =>
            "<node name=\"" + name + "\"><node name=\"base\" type=\"String\">" + baseType + "</node><node name=\"none\"/></node>";
    }
}
