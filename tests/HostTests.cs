/*
 * Checks host-level behaviour of one side: settings loaded from a JSON file beside the test
 * binary, DataSynchronizer setup, the answers an outside side gives with no lab, the
 * value-conversion extensions and embedded resource lookup. Most tests call Start from SideTest
 * first, which configures the shared Common.Settings and a core connection. The settings test
 * instead clears the cached static settings through reflection, so the next Common.Settings read
 * has to come from disk.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Norneno.SyncSide.Tests
{
    public class HostTests : SideTest
    {
        [Fact]
        public void MissingSettingsFileIsWrittenWithDefaultsAndSaved()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Norneno.Settings.Json");
            File.Delete(file);
            // Setting the private static cache to null means the next Common.Settings read cannot
            // return settings already held in memory.
            var cachedSettings = typeof(Common).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static);
            cachedSettings.SetValue(null, null);

            // After the file was deleted, the read must yield defaults, with IsExternal false, and
            // must write the file back.
            Assert.False(Common.Settings.IsExternal);
            Assert.True(File.Exists(file));

            Common.Settings.Node = "Saved";
            Common.SaveSettings();
            // Clearing the cache again makes the following read come from the saved file, so the
            // assertion proves that SaveSettings persisted Node.
            cachedSettings.SetValue(null, null);
            Assert.Equal("Saved", Common.Settings.Node);
        }

        [Fact]
        public void DataSynchronizerSetsUpTheSideAndBuildsClientAccessOnce()
        {
            var synchronizer = Start(isExternal: true);
            Settings.SupportEmailAddress = "lab@example.org";

            Assert.StartsWith("tests-", Common.ClientId);
            Assert.IsType<CORE.Support.CoreConnectionV8>(Common.Core);
            Assert.Equal("lab@example.org", synchronizer.SupportEmailAddress);
            Assert.IsType<ClientAccess>(synchronizer.DataAccess);
            // Getting the same instance on two reads shows DataAccess is built once and then
            // reused.
            Assert.Same(synchronizer.DataAccess, synchronizer.DataAccess);
            Assert.Empty(synchronizer.GetNextJournals());
        }

        [Fact]
        public void OutsideSideAnswersLookupsWithoutALab()
        {
            Start(isExternal: true);
            var access = new ClientAccess();

            Assert.True(access.IsOnline().IsGood);
            Assert.IsType<DateTime>(access.GetNextHotStamp());
            Assert.Null(access.GetPatientInfo("P-1"));
            Assert.Null(access.GetContactsForFacility("F-1", 1));
            Assert.Empty(access.GetUpdatesFor("PATIENTS", "key", null, 1).Rows);
            // An outside side has no lab, so lookups give fixed answers: null for patients and
            // contacts, an empty updates table, and an Unknown row for Sex.
            Assert.Equal("Unknown", access.GetStaticDataFor("Sex").Rows[0]["Display"]);
        }

        [Fact]
        public void ExtensionsConvertLabValues()
        {
            Assert.Equal("Male", "M".ConvertSLSexToGender());
            Assert.Equal("Female", "WECA".ConvertSLSexToGender());
            Assert.Equal("X", "X".ConvertSLSexToGender());
            // The text of an empty JSON array converts to an empty string.
            Assert.Equal("", "[]".ToStringFromObject());
            Assert.Null(DBNull.Value.DbNullToNull());
            var inner = new InvalidOperationException("inner");
            // GetInnerException walks down to the innermost exception, which is two levels below
            // the outer one here.
            Assert.Same(inner, new Exception("outer", new Exception("middle", inner)).GetInnerException());
        }

        [Fact]
        public void ResourceTextComesFromTheCallingAssembly()
        {
            var lab = new StarLimsDataAccess("http://localhost/unused", "user", "pass");

            // Ready.sql is found among the test assembly's resources because the test assembly is
            // the caller. A missing name throws, and the message contains that name.
            Assert.Equal("SELECT 1 AS Ready", lab.GetResourceText("Ready.sql").Trim());
            Assert.Contains("Missing.sql", Assert.Throws<Exception>(() => lab.GetResourceText("Missing.sql")).Message);
        }
    }
}
