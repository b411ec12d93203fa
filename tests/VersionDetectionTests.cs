/*
 * Writes the registry values each detection reads into a private Mono registry, then checks the
 * detections and how GSKUVersion compares and prints itself. Since all tests share one registry,
 * each test writes every value it asserts on just before asserting.
 */
using System;
using System.IO;
using Microsoft.Win32;
using VersionDetection;
using Xunit;
using static VersionDetection.VersionDetection;

namespace Tests
{
    /// <summary>
    /// Mono reads MONO_REGISTRY_PATH at the process's first registry call, so the registry folder
    /// is set before any; only this class uses the registry.
    /// </summary>
    public class VersionDetectionTests
    {
        private const string CurrentVersion = @"Software\Microsoft\Windows NT\CurrentVersion";

        static VersionDetectionTests()
        {
            // A GUID folder gives each run an empty registry, and the static constructor runs
            // before any test touches it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid()));
        }

        private static void SetValue(string key, string name, string value)
        {
            // CreateSubKey opens the key, or creates it along with any missing parents, so the
            // first write builds the whole path.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey subKey = hklm.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
        }

        [Fact]
        public void EditionSubstringTellsV0HAndV0G()
        {
            // Only the "V0-H." or "V0-G." part of the edition string decides which check holds.
            SetValue(CurrentVersion, "EditionSubstring", "神州网信政府版(V0-H.1020.000)");
            Assert.True(IsV0H());
            Assert.False(IsV0G());

            SetValue(CurrentVersion, "EditionSubstring", "神州网信政府版(V0-G.1012.000)");
            Assert.True(IsV0G());
            Assert.False(IsV0H());

            // Without a letter after V0, neither check matches.
            SetValue(CurrentVersion, "EditionSubstring", "神州网信政府版(V0.1020.000)");
            Assert.False(IsV0H());
        }

        [Fact]
        public void ModelTells0428()
        {
            // The trailing V0 versus V1 in the Model value decides the check.
            SetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", "Model", "Windows10 中国政府专用版 V0");
            Assert.True(Is0428());

            SetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", "Model", "Windows10 中国政府专用版 V1");
            Assert.False(Is0428());
        }

        [Fact]
        public void EditionSubVersionTellsV2020AndV2022()
        {
            SetValue(CurrentVersion, "EditionSubVersion", "V2020-L.1207.000");
            Assert.True(IsV2020());
            Assert.False(IsV2022());

            SetValue(CurrentVersion, "EditionSubVersion", "V2022-L.1345.000");
            Assert.True(IsV2022());
            Assert.False(IsV2020());
        }

        [Fact]
        public void GSKUVersionComparesNumbersAndBuildDates()
        {
            GSKUVersion v = new GSKUVersion("10", "H", "1020", "061521");
            GSKUVersion older = new GSKUVersion("9", "H", "999", "000");
            // Numbers compare by value; as text, "10" would sort below "9".
            Assert.Equal(1, v.CompareMajor(older));
            Assert.Equal(1, v.CompareMinor(older));
            Assert.Equal(1, v.CompareBuildNumber(older));
            // Only the last argument differs here, and CompareBuildNumber reports the two as
            // equal.
            Assert.Equal(0, older.CompareBuildNumber(new GSKUVersion("9", "H", "999", "1")));
            // IsSame ignores the letter but not the last field.
            Assert.True(GSKUVersion.IsSame(v, new GSKUVersion("10", "G", "1020", "061521")));
            Assert.False(GSKUVersion.IsSame(v, new GSKUVersion("10", "H", "1020", "061621")));
            Assert.Equal("GSKUv10-H.1020.061521", v.ToString());
            // An empty letter drops the hyphen from the text form.
            Assert.Equal("GSKUv0.1020.000", new GSKUVersion("0", "", "1020", "000").ToString());
        }
    }
}
