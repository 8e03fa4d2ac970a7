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
    }
}
