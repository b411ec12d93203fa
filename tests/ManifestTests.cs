/*
 * Tests parsing DORSALIO manifests from a file or a string into identity, files, shortcuts and
 * task definitions. It also covers caller-supplied section parsers, the per-destination CSV
 * report, shortcut creation with path redirection, and FormatException on bad input. The alias
 * keeps FileOperation meaning the manifest's enum rather than the FileOperation namespace.
 */
using System;
using System.IO;
using DORSALIO.Manifest;
using Xunit;

namespace Tests
{
    using FileOperation = DORSALIO.Manifest.FileOperation;

    public class ManifestTests
    {
        /// <summary>
        /// The sample covers each operation spelling: "add" and "delete" map to Add and Delete,
        /// while a capitalised "Add" gives Unknown. It has no language or manifestVersion, so the
        /// defaults apply (zh-cn for language), and the hash "AQID" is Base64 for the bytes 1, 2,
        /// 3.
        /// </summary>
        private const string Manifest = @"<manifest>
  <dorsalioIdentity name='App' version='1.2.0.0' />
  <files>
    <file><name>a.exe</name><sourceName>a.exe</sourceName><sourcePath>src\</sourcePath><destinationPath>d1</destinationPath><destinationPath>d2</destinationPath><hash256>AQID</hash256><fileVersion>1.0.0.1</fileVersion><operation>add</operation></file>
    <file><name>b.dll</name><destinationPath>d3</destinationPath><operation>delete</operation></file>
    <file><name>c.dll</name><destinationPath>d4</destinationPath><operation>Add</operation></file>
  </files>
  <shortCuts><shortCut description='App link'><operation>add</operation><targetFile>t</targetFile><shortCutFile>s</shortCutFile><workingDir>w</workingDir></shortCut></shortCuts>
</manifest>";

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private static DORSALIOManifest Parse(string xml)
        {
            DORSALIOManifest manifest = new DORSALIOManifest();
            manifest.parseXmlString(xml);
            return manifest;
        }

        [Fact]
        public void ParsesFromFileAndFromString()
        {
            string file = Path.Combine(NewFolder(), "manifest.xml");
            File.WriteAllText(file, Manifest);
            DORSALIOManifest fromFile = new DORSALIOManifest();
            fromFile.parseFile(file);
            // Parsing the same file twice must not duplicate entries, as the three files and the
            // single shortcut asserted below show.
            fromFile.parseFile(file);

            foreach (DORSALIOManifest manifest in new[] { fromFile, Parse(Manifest) })
            {
                Assert.Equal("App", manifest.DORSALIOIdentity.Name);
                Assert.Equal(new Version(1, 2, 0, 0), manifest.DORSALIOIdentity.Version);
                Assert.Equal("zh-cn", manifest.DORSALIOIdentity.Language);
                DORSALIOManifestFile[] files = manifest.DORSALIOManifestFiles;
                Assert.Equal(new[] { "d1", "d2" }, files[0].Destinations);
                Assert.Equal(new byte[] { 1, 2, 3 }, files[0].FileHash);
                Assert.Equal(new Version(1, 0, 0, 1), files[0].FileVersion);
                Assert.Equal(new[] { FileOperation.Add, FileOperation.Delete, FileOperation.Unknown }, Array.ConvertAll(files, f => f.FileOperation));
                DORSALIOManifestShortcut shortcut = Assert.Single(manifest.DORSALIOManifestShortcuts);
                Assert.Equal(new[] { "App link", "t", "s", "w" }, new[] { shortcut.Description, shortcut.TargetFile, shortcut.ShortcutFile, shortcut.WorkingDirectory });
                Assert.Equal(FileOperation.Add, shortcut.Operation);
            }
        }

        [Fact]
        public void ReadsTaskDefinitions()
        {
            // TEMP points to a fresh folder so that any file written while the tasks are read
            // lands there; NewTaskFromFile reads task XML only from a file.
            Environment.SetEnvironmentVariable("TEMP", NewFolder());
            DORSALIOManifest manifest = Parse("<manifest><taskSchedulers><tasks><Task><Actions /></Task><Other /></tasks></taskSchedulers></manifest>");
            // Only the Task element becomes a definition; its sibling Other is skipped.
            Assert.Equal("<Task><Actions /></Task>", Assert.Single(manifest.DORSALIOManifestTaskSchedulers).XmlText);
        }

        [Fact]
        public void CallersParsersServeAnotherManifestVersion()
        {
            DORSALIOManifest manifest = new DORSALIOManifest();
            string parsed = null;
            // Parsers is keyed by section element name, and a handler added here receives that
            // element's node.
            manifest.Parsers.Add("files", node => parsed = node.InnerXml);
            manifest.parseXmlString("<manifest manifestVersion='2.0'><dorsalioIdentity name='App' /><files><file /></files></manifest>");
            // With version 2.0 the identity and files are not filled in and stay null, while the
            // caller's handler still sees the files node.
            Assert.Equal(new Version(2, 0), manifest.ManifestVersion);
            Assert.Equal("<file />", parsed);
            Assert.Null(manifest.DORSALIOIdentity);
            Assert.Null(manifest.DORSALIOManifestFiles);
        }

        [Fact]
        public void WritesAReportRowPerDestination()
        {
            string folder = NewFolder();
            DORSALIOManifestHelper.toCsvFile(Parse(Manifest), folder);
            // Trace: a.exe, with destinations d1 and d2, gives two rows, each with the source path
            // plus the source name and the hash text. Add prints "+", Delete prints "-", and
            // Unknown prints its name. Missing values leave empty columns.
            Assert.Equal(new[]
            {
                "Destination Path, File Name, Source File, File Version, Hash256, Operation",
                @"d1,a.exe,src\a.exe,1.0.0.1,AQID,+",
                @"d2,a.exe,src\a.exe,1.0.0.1,AQID,+",
                "d3,b.dll,,,,-",
                "d4,c.dll,,,,Unknown",
            }, File.ReadAllLines(Path.Combine(folder, "App.file.csv")));

            // A manifest with no files writes no report at all.
            DORSALIOManifestHelper.toCsvFile(Parse("<manifest><dorsalioIdentity name='None' /></manifest>"), folder);
            Assert.False(File.Exists(Path.Combine(folder, "None.file.csv")));
        }

        [Fact]
        public void CreatesShortcutThroughRedirectedPaths()
        {
            string programFiles = Path.Combine(NewFolder(), "Program Files");
            // The variable ends in " (x86)". After expansion, the shortcut and target paths lose
            // that suffix while the working directory keeps it, as the asserted lines show.
            Environment.SetEnvironmentVariable("MANIFEST_TEST_PROGRAMS", programFiles + " (x86)");
            DORSALIOManifestHelper.createShortcut(new DORSALIOManifestShortcut
            {
                Description = "App link",
                ShortcutFile = @"%MANIFEST_TEST_PROGRAMS%\links\app.lnk",
                TargetFile = @"%MANIFEST_TEST_PROGRAMS%\app.exe",
                WorkingDirectory = programFiles + @" (x86)\bin",
            });
            // Save writes the target, working folder, window style and description one per line;
            // the style comes out as 1, and the links folder was created along the way.
            Assert.Equal(new[] { programFiles + @"\app.exe", programFiles + @" (x86)\bin", "1", "App link" },
                File.ReadAllLines(Path.Combine(programFiles, "links", "app.lnk")));

            DORSALIOManifestHelper.createShortcut(new DORSALIOManifestShortcut { ShortcutFile = programFiles + @"\links\bare.lnk", TargetFile = "t" });
            // With no working directory set, the second line is empty.
            Assert.Equal("", File.ReadAllLines(Path.Combine(programFiles, "links", "bare.lnk"))[1]);
        }

        [Fact]
        public void MalformedHashOrManifestVersionThrows()
        {
            // A hash that is not Base64 and a version that is not numeric both fail during
            // parsing, not later.
            Assert.Throws<FormatException>(() => Parse("<manifest><files><file><hash256>not base64!</hash256></file></files></manifest>"));
            Assert.Throws<FormatException>(() => Parse("<manifest manifestVersion='1.x' />"));
        }
    }
}
