using System.Linq;
using File_System_Explorer.ViewModels;
using Xunit;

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
