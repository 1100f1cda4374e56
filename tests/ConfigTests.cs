/*
 * Checks that a workplace configuration written through Resource.GetConfig reads back through
 * Resource.GetConfigs from the same storage with its name, databases, product version and options.
 * It also checks that a later Save on the writer followed by Update on the reader picks up a
 * change.
 */
using System;
using System.Linq;
using Xunit;

namespace Domino.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigSavedAndReadBack()
        {
            Uri server = new Uri("oracledb://dbhost:1521/orcl");
            WorkplaceConfig config = Resource.GetConfig(new Uri(Storage.At("storage")), "office");
            config.Name = "Офис";
            config.Options.Add(WorkplaceConfig.Option.ProjectEdit);
            config.ChnageDatabase("P1", ResourceInfo.CreateDatabase(server, "SCH1"));
            config.ChnageDatabase("p2", ResourceInfo.CreateDatabase(server, "SCH1"));
            config.GetProduct("P1").ChangeDefaultVersionID(new Version(8, 1));

            WorkplaceConfig read = Resource.GetConfigs(new Uri(Storage.At("storage")), new CompanyInfo("COMP")).Single(c => c.ID == "office");

            Assert.Equal("Офис", read.ToString());
            // The database Uri is expected to be the server Uri with the scheme name appended as a
            // last path segment.
            Assert.Equal(new Uri("oracledb://dbhost:1521/orcl/SCH1"), read.GetDatabase("P1").Uri);
            // "P1" and "p2" were set to the same server and scheme, and the reader is asked for
            // lowercase "p1", so product IDs are expected to match regardless of case.
            Assert.Equal(read.GetDatabase("p1").Uri, read.GetDatabase("p2").Uri);
            Assert.Equal(new Version(8, 1), read.GetProduct("P1").Version);
            Assert.Contains(WorkplaceConfig.Option.ProjectEdit, read.Options);
            config.Options.Clear();
            config.Save();
            read.Update();
            Assert.Empty(read.Options);
        }
    }
}
