using System;
using System.IO;
using System.Linq;
using File_System_Explorer.ViewModels;
using Xunit;

// Each test class that starts an Engine saves the user settings on a first start; the program
// starts one Engine, so the tests do not start theirs at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileSystemExplorer.Tests
{
    public class StartTests
    {
        [Fact]
        public void LocatorStartsTheEngineWhichFindsTheVmdkPluginAndGreets()
        {
            ViewModelLocator locator = new ViewModelLocator();

            Assert.Equal(new[] { "VMWare VMDK" }, locator.Engine.GetDataProviderList().ToArray());
            string trace = ((DebugTraceViewModel)locator.dbViewModel).Text;
            Assert.Contains("Hello from the engine", trace);
            Assert.Contains("Exploration Directory: ", trace);
        }

        [Fact]
        public void PluginsOfOneNameKeepTheFirstAndTraceTheCause()
        {
            string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            string copy = Path.Combine(plugins, "Selrezo.Vmdk.Copy.dll");
            File.Copy(Path.Combine(plugins, "Selrezo.Vmdk.dll"), copy, true);
            try
            {
                ViewModelLocator locator = new ViewModelLocator();

                Assert.Equal(new[] { "VMWare VMDK" }, locator.Engine.GetDataProviderList().ToArray());
                Assert.Contains("Error loading data providers: ", ((DebugTraceViewModel)locator.dbViewModel).Text);
            }
            finally
            {
                File.Delete(copy);
            }
        }
    }
}
