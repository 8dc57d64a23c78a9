/*
 * Tests profiles and their config, firmware bundles, a single-threaded work queue, folder-watching
 * object lists and file labels. Each test instance gets its own temp folder, which Dispose
 * deletes. Profile tests create managers on the real disk from an inline default config, firmware
 * tests write and load a bundle holding a two-block main firmware, and the watched-list tests use
 * an in-memory file system with a test serializer that accepts only files containing "item".
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Core;
using Prinonia.Core.Firmware;
using Prinonia.Core.IO;
using Xunit;

namespace Prinonia.Core.Tests
{
    public sealed class CoreJobTests : IDisposable
    {
        /// <summary>
        /// Only two values exist; "display.speed" is never set by the tests, so reading 10 back
        /// proves that defaults survive saving and copying.
        /// </summary>
        private const string DefaultConfig =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<config version=\"1.0\" xmlns=\"http://www.vendor.example/cps/config\">" +
            "<node name=\"ui-flags\" type=\"List\"><node name=\"language\" type=\"String\">en</node></node>" +
            "<node name=\"display\" type=\"List\"><node name=\"speed\" type=\"Number\">10</node></node>" +
            "</config>";

        /// <summary>
        /// The folder is unique to each test instance, so profile and bundle files never mix
        /// between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "prinonia-core-tests-" + Guid.NewGuid().ToString("N"));
        private readonly DefaultFileSystem _fs = new DefaultFileSystem();

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Every call makes a new manager over the same folder, so a second manager must read from
        /// disk what the first one saved; no upgrade transformer is passed.
        /// </summary>
        private UserProfileManager NewManager() =>
            new UserProfileManager(_fs, Path.Combine(_dir, "profiles"), "en",
                () => new MemoryStream(Encoding.UTF8.GetBytes(DefaultConfig)), null);

        [Fact]
        public void ProfileConfigChangeIsSavedAndLoadedAgain()
        {
            var profile = NewManager().CreateNewProfile();
            profile.Name = "Examiner";
            profile.Config.SetString("ui-flags.language", "de");
            // The config is saved explicitly before a second manager loads the profile by its ID.
            profile.Config.Save();

            var loaded = NewManager().GetProfile(profile.ProfileID);

            Assert.True(File.Exists(Path.Combine(_dir, "profiles", profile.ProfileID, "config.xml")));
            Assert.Equal("Examiner", loaded.Name);
            Assert.Equal("de", loaded.Config.GetString("ui-flags.language"));
            Assert.Equal("10", loaded.Config.GetString("display.speed"));
        }

        [Fact]
        public void CopiedConfigIsHeldAndSavedByTheNewProfile()
        {
            var manager = NewManager();
            var source = manager.CreateNewProfile();
            source.Name = "Examiner";
            source.Config.SetString("ui-flags.language", "de");
            source.Config.Save();
            var target = manager.CreateNewProfile();

            // CopyConfigurationFrom also saves: the config is not dirty afterwards, and a fresh
            // manager reads "de" and the default speed; the profile name is not copied.
            target.CopyConfigurationFrom(source.Config);

            Assert.Equal("de", target.Config.GetString("ui-flags.language"));
            Assert.Null(target.Name);
            Assert.False(target.Config.IsDirty);
            var loaded = NewManager().GetProfile(target.ProfileID);
            Assert.Equal("de", loaded.Config.GetString("ui-flags.language"));
            Assert.Equal("10", loaded.Config.GetString("display.speed"));
            Assert.Null(loaded.Name);
        }

        [Fact]
        public void EmptyProfilesFolderGetsADefaultProfileAndMissingOnesThrow()
        {
            var manager = NewManager();
            // With an empty profiles folder, the manager creates one profile from the default
            // config, which carries "en".
            var ids = manager.GetProfileIDs();

            Assert.Single(ids);
            Assert.Equal("en", manager.CurrentProfile.Config.GetString("ui-flags.language"));
            Assert.Throws<UserProfileNotFoundException>(() => manager.GetProfile("nobody"));
            // A profile folder without config.xml raises ConfigFileNotFoundException, not the
            // not-found exception that an unknown id raises.
            Directory.CreateDirectory(Path.Combine(_dir, "profiles", "noconfig"));
            Assert.Throws<ConfigFileNotFoundException>(() => manager.GetProfile("noconfig"));
        }

        [Fact]
        public void PathValuesEndInASeparatorAndStoreTheDocumentsFolderAsAToken()
        {
            var config = NewManager().CreateNewProfile().Config;
            var docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            config.SetValueCreate("folders.subjects", Path.Combine(docs, "CPS", "subjects"), Prinonia.Core.Config.ConfigNodeValueType.Path);

            // The stored raw value puts the %MYDOCUMENTS% token where the documents folder was,
            // while GetPath expands it and appends a directory separator.
            Assert.StartsWith("%MYDOCUMENTS%", config.GetNode("folders.subjects").RawValue);
            Assert.Equal(Path.Combine(docs, "CPS", "subjects") + Path.DirectorySeparatorChar, config.GetPath("folders.subjects"));
        }

        [Fact]
        public void ChangingOnlyTheCaseOfAStringOrPasswordIsKept()
        {
            var config = NewManager().CreateNewProfile().Config;
            config.SetValueCreate("security.password", "secret", Prinonia.Core.Config.ConfigNodeValueType.Password);
            config.Save();
            var changes = 0;
            // The event is attached after Save and counts mutations of the password node only.
            config.GetNode("security.password").NodeMutationEvent += (n, e) => changes++;

            // A case-only change counts as a real change for both types: each reads back with its
            // new case, the password node fires exactly one event, and the config becomes dirty.
            config.SetValue("security.password", "Secret");
            config.SetString("ui-flags.language", "EN");

            Assert.Equal("Secret", config.GetString("security.password"));
            Assert.Equal("EN", config.GetString("ui-flags.language"));
            Assert.Equal(1, changes);
            Assert.True(config.IsDirty);
        }

        private static FirmwareFile MakeMainFirmware()
        {
            // The fixed seed 7 makes the block bytes the same on every run.
            var rnd = new Random(7);
            // Two blocks of 0x1000 random bytes each, created with 0x10 and 0x11 as first
            // argument.
            var blocks = Enumerable.Range(0, 2).Select(i =>
            {
                var data = new byte[0x1000];
                rnd.NextBytes(data);
                return MemoryBlock.Create(0x10 + i, data);
            }).ToArray();
            byte[] md5;
            // The MD5 covers both blocks' data joined in order and goes into the metadata; loading
            // a bundle compares page data against it, as DamagedFirmwareBundleIsRejected shows.
            using (var hash = MD5.Create())
                md5 = hash.ComputeHash(blocks.SelectMany(b => b.Data).ToArray());
            var meta = new FirmwareMetadata(FirmwareMetadata.FWType.Main, blocks.Length, md5, new Version(3, 4), "Vendor",
                new DateTimeOffset(2024, 5, 6, 0, 0, 0, TimeSpan.Zero), true, new byte[20], new Version(0, 0));
            return FirmwareFile.CreateFrom(blocks, meta);
        }

        private string WriteBundle()
        {
            Directory.CreateDirectory(_dir);
            var path = Path.Combine(_dir, "elite.cpfw");
            using (var file = File.Create(path))
            using (var bundle = FirmwareBundle.Create(file, new Version(5, 0), new DateTimeOffset(2024, 6, 1, 0, 0, 0, TimeSpan.Zero)))
            {
                // The callback receives the metadata block's bytes before they are written; here
                // it leaves them unchanged, while BundleCarriesTheSignedFirmware sets the first
                // byte and finds it again after loading.
                bundle.AddMainFirmware(MakeMainFirmware(), block => { });
                bundle.SetBundleMessage("test bundle");
            }
            return path;
        }

        [Fact]
        public void FirmwareBundleIsReadAndValidated()
        {
            var path = WriteBundle();

            using (var stream = File.OpenRead(path))
            {
                var bundle = FirmwareBundle.Load(stream);
                Assert.True(bundle.Metadata.IsValid);
                Assert.Equal(new Version(5, 0), bundle.Metadata.Version);
                var meta = (FirmwareMetadata)bundle.MainFirmware.Metadata;
                Assert.Equal(FirmwareMetadata.FWType.Main, meta.FirmwareType);
                Assert.Equal(new Version(3, 4), meta.Version);
                Assert.Equal(2, bundle.MainFirmware.MemoryBlocks.Count);
                // Only a main firmware was added, so the display firmware is null.
                Assert.Null(bundle.DisplayFirmware);
            }
        }

        [Fact]
        public void BundleCarriesTheSignedFirmware()
        {
            var stream = new MemoryStream();
            using (var bundle = FirmwareBundle.Create(stream, new Version(5, 0), new DateTimeOffset(2024, 6, 1, 0, 0, 0, TimeSpan.Zero)))
                bundle.AddMainFirmware(MakeMainFirmware(), block => block[0] = 0xA5);

            // Create wrote into the memory stream, so it is rewound before Load reads it back.
            stream.Position = 0;
            var main = FirmwareBundle.Load(stream).MainFirmware;
            Assert.Equal(0xA5, main.MetadataBlock.Data[0]);
            // The loaded main firmware reports the bundle's 5.0 as its BundleVersion.
            Assert.Equal(new Version(5, 0), main.Metadata.BundleVersion);
        }

        [Fact]
        public void DamagedFirmwareBundleIsRejected()
        {
            var path = WriteBundle();
            // The written archive is opened for update so the main-signed.fw entry can be replaced
            // with a damaged copy.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                var entry = zip.GetEntry("main-signed.fw");
                string text;
                using (var reader = new StreamReader(entry.Open()))
                    text = reader.ReadToEnd();
                // Flip one hex digit in the last data line (a firmware page, not the metadata block).
                var lines = text.TrimEnd().Split('\n');
                var last = lines[lines.Length - 1].TrimEnd('\r');
                // A leading '0' becomes '1' and any other character becomes '0', so the line
                // always changes; the lines are joined again with "\n".
                lines[lines.Length - 1] = (last[0] == '0' ? "1" : "0") + last.Substring(1);
                // The entry is deleted and then written again under the same name with the damaged
                // text.
                entry.Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("main-signed.fw").Open()))
                    writer.Write(string.Join("\n", lines));
            }

            using (var stream = File.OpenRead(path))
            {
                // Load must refuse the bundle with a FirmwareValidationException whose message
                // names the checksum mismatch.
                var ex = Assert.Throws<FirmwareValidationException>(() => FirmwareBundle.Load(stream));
                Assert.Contains("MD5 checksum mismatch", ex.Message);
            }
        }

        [Fact]
        public void AWorkItemThatThrowsLeavesTheQueueRunning()
        {
            var context = new SingleThreadSynchronizationContext("TEST-QUEUE");
            // The queue loop runs on a pool thread through Task.Run, and the test posts work to it
            // from its own thread.
            var loop = Task.Run(context.RunOnCurrentThread);
            var ran = new ManualResetEventSlim();
            // The first item throws; the second must still run, and Complete must then let the
            // loop return within 5 s.
            context.Post(_ => throw new InvalidOperationException("work item failed"), null);
            context.Post(_ => ran.Set(), null);

            Assert.True(ran.Wait(5000));
            context.Complete();
            Assert.True(loop.Wait(5000));
        }

        [Fact]
        public void AWorkItemPostedAfterTheQueueEndedStillRuns()
        {
            var context = new SingleThreadSynchronizationContext("TEST-QUEUE");
            // Complete is called with no loop ever started, yet the item posted afterwards must
            // still run within 5 s.
            context.Complete();
            var ran = new ManualResetEventSlim();
            context.Post(_ => ran.Set(), null);

            Assert.True(ran.Wait(5000));
        }

        /// <summary>An object stored one per file: the file holds the word "item".</summary>
        public sealed class WatchedItem : SerializableObjectImpl<WatchedItem>, ISerializableObjectIndexSetter
        {
            /// <summary>When set, each item waits (up to a second) in SetIndex until every item being added has taken its index.</summary>
            public static CountdownEvent IndexGate;

            public WatchedItem(ISerialization serialization, string directory) : base(serialization, null, null, directory, null) { }

            /// <summary>
            /// Index is set before the gate is signalled, so with a gate of 2 both items stay
            /// inside SetIndex until each has its index; the one-second wait keeps a lone item from
            /// blocking for longer.
            /// </summary>
            public void SetIndex(int index)
            {
                Index = index;
                var gate = IndexGate;
                if (gate != null)
                {
                    gate.Signal();
                    gate.Wait(TimeSpan.FromSeconds(1));
                }
            }
        }

        public sealed class WatchedItemSerializer : Serializer<WatchedItem>
        {
            /// <summary>
            /// Static and set whenever Deserialize meets content other than "item", so a test can
            /// wait until a damaged file has been read and refused.
            /// </summary>
            public static readonly ManualResetEventSlim Rejected = new ManualResetEventSlim();

            public WatchedItemSerializer(ISerialization serialization, Prinonia.Core.Config.IReadOnlyConfig config) : base(serialization, config) { }

            protected override WatchedItem Deserialize(Stream inputStream, Encoding encoding)
            {
                // The reader leaves the stream open, so closing it does not close the caller's
                // stream.
                using (var reader = new StreamReader(inputStream, encoding, false, 1024, true))
                {
                    if (reader.ReadToEnd() != "item")
                    {
                        Rejected.Set();
                        throw new InvalidDataException("not an item: " + FilePath);
                    }
                }
                // The new item's directory is the folder of the file being read.
                return new WatchedItem(GetSerialization(), Path.GetDirectoryName(FilePath));
            }

            /// <summary>
            /// Any evidence is accepted, so every file reaches Deserialize, and the content check
            /// there decides.
            /// </summary>
            public override bool CanDeserialize(byte[] evidence) => true;
            protected override void Serialize(WatchedItem obj, Stream stream) => stream.Write(Encoding.UTF8.GetBytes("item"));
            public override string GetSerializationDirectoryName() => ".";
            /// <summary>
            /// "itm" matches the "*.itm" pattern the watched list filters on.
            /// </summary>
            public override string GetFileExtension() => "itm";
        }

        private SerializableObjectList<WatchedItem> NewWatchedList(MemoryFileSystem fs)
        {
            // The program selects its profile at start-up, before any file is watched.
            var manager = NewManager();
            Assert.NotNull(manager.CurrentProfile);
            // The serialization is rooted at the temp folder but works on the given in-memory file
            // system, where the list watches "/items".
            var serialization = new Serialization(_dir, manager, fs);
            serialization.Register(typeof(WatchedItem), SerializerKind.CPSpro2010, typeof(WatchedItemSerializer));
            return new SerializableObjectList<WatchedItem>(serialization, null, SerializerKind.CPSpro2010, "/items", "*.itm", null);
        }

        [Fact]
        public void ADamagedFileAppearingInAWatchedFolderIsSkippedAndLaterFilesStillLoad()
        {
            var fs = new MemoryFileSystem();
            using (var list = NewWatchedList(fs))
            {
                var added = new BlockingCollection<WatchedItem>();
                // Each added item goes into a BlockingCollection, so the test can wait, with a
                // timeout, for items the list adds as files appear.
                list.ListChanged += (s, e) => { foreach (var item in e.AddedItems) added.Add(item); };

                fs.SetFileContents("/items/damaged.itm", Encoding.UTF8.GetBytes("<trunc"));
                // Waiting for Rejected fixes the order: the damaged file has already been read and
                // refused before the good one is written.
                Assert.True(WatchedItemSerializer.Rejected.Wait(TimeSpan.FromSeconds(5)));
                fs.SetFileContents("/items/good.itm", Encoding.UTF8.GetBytes("item"));

                Assert.True(added.TryTake(out var loaded, TimeSpan.FromSeconds(5)));
                Assert.Equal("good", loaded.FileNameWithoutExtension);
                // Only the good file made it into the list.
                Assert.Single(list);
            }
        }

        [Fact]
        public void FilesAppearingTogetherInAWatchedFolderGetDistinctIndexes()
        {
            var fs = new MemoryFileSystem();
            using (var list = NewWatchedList(fs))
            {
                var added = new BlockingCollection<WatchedItem>();
                list.ListChanged += (s, e) => { foreach (var item in e.AddedItems) added.Add(item); };
                // A count of 2 makes each of the two items wait in SetIndex until both have taken
                // an index, so the two additions overlap.
                WatchedItem.IndexGate = new CountdownEvent(2);
                try
                {
                    fs.SetFileContents("/items/a.itm", Encoding.UTF8.GetBytes("item"));
                    fs.SetFileContents("/items/b.itm", Encoding.UTF8.GetBytes("item"));

                    Assert.True(added.TryTake(out var first, TimeSpan.FromSeconds(10)));
                    Assert.True(added.TryTake(out var second, TimeSpan.FromSeconds(10)));
                    // The items may arrive in either order, so their indexes are sorted before
                    // they are compared with 0 and 1.
                    Assert.Equal(new[] { 0, 1 }, new[] { first.Index, second.Index }.OrderBy(i => i).ToArray());
                    Assert.Equal(2, list.Count);
                }
                finally
                {
                    // The static gate is cleared in finally so that it never holds items in later
                    // tests.
                    WatchedItem.IndexGate = null;
                }
            }
        }

        [Fact]
        public void FileLabelIsReadFromXmlHeaderOrFallsBackToFileName()
        {
            // This test uses the real file system, unlike the watched-list tests.
            var serialization = new Serialization(_dir, NewManager(), _fs);
            Directory.CreateDirectory(_dir);
            var labelled = Path.Combine(_dir, "a.cps");
            var unlabelled = Path.Combine(_dir, "b.cps");
            var binary = Path.Combine(_dir, "c.bio");
            File.WriteAllText(labelled, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<subject><label>Jane Doe</label></subject>");
            File.WriteAllText(unlabelled, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<chart></chart>");
            File.WriteAllBytes(binary, new byte[] { 1, 2, 3, 4 });

            // The label comes from the <label> element of the XML; an XML file without one falls
            // back to the file name with its extension, and binary or missing files give null.
            Assert.Equal("Jane Doe", serialization.GetFileLabel(labelled));
            Assert.Equal("b.cps", serialization.GetFileLabel(unlabelled));
            Assert.Null(serialization.GetFileLabel(binary));
            Assert.Null(serialization.GetFileLabel(Path.Combine(_dir, "missing.cps")));
        }
    }
}
