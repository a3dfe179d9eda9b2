/*
 * Starts the stand-in for the H6H2 controller on a pseudo-terminal linked to the given path:
 * dotnet run --project stubs/Configurator.FakeDevice -- /tmp/ttyH6H2 [--build 100] [--uc 1] [--memory file.hex]
 */
using System;
using System.IO;
using System.Threading;

namespace Configurator.FakeDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length % 2 != 1)
            {
                Console.Error.WriteLine("usage: Configurator.FakeDevice PATH [--build N] [--uc N] [--memory FILE.hex]");
                return 2;
            }

            ushort build = 200;
            byte uc = 1;
            string memory = null;
            for (var i = 1; i < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--build": build = ushort.Parse(args[i + 1]); break;
                    case "--uc": uc = byte.Parse(args[i + 1]); break;
                    case "--memory": memory = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            using (var device = new FakeDevice(build, uc) { Log = Console.WriteLine })
            {
                if (memory != null)
                {
                    device.LoadMemory(File.ReadAllText(memory));
                }

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                device.Start(args[0]);
                Console.WriteLine($"H6H2 stand-in (build {build}, uc {uc}) on {args[0]}; Ctrl+C stops it");
                stop.Wait();
            }

            return 0;
        }
    }
}
