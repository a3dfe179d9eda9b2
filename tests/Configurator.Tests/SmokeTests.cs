using System.Threading.Tasks;
using Autofac;
using Configurator.Device;
using Configurator.Device.Searching;
using Xunit;

namespace Configurator.Tests
{
    public class SmokeTests
    {
        [Fact]
        public async Task Finds()
        {
            var path = TestHost.NewPortPath();
            using var fake = new FakeDevice.FakeDevice(200, 1) { Log = System.Console.WriteLine };
            fake.Start(path);
            using var container = TestHost.Build(new CommandLineArgs(), path);
            var info = await TestHost.ConnectAsync(container);
            Assert.Equal(DeviceStatus.Valid, info.Status);
        }
    }
}
