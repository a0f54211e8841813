using System;
using System.IO;
using Carbon.Simulation;

namespace CarbonSimulationExample
{
    /// <summary>
    /// Opens a one-machine session on the data in data/, lets the simulation run a few frames,
    /// schedules the command that ends it, and prints the frames and the events the
    /// presentation saw.
    /// </summary>
    public static class Program
    {
        private const uint kFramesBeforeCommand = 5;

        public static int Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            var host = new ExampleHost(dataFolder);
            host.Start();

            bool advanced = host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= kFramesBeforeCommand, TimeSpan.FromSeconds(10));
            Console.WriteLine($"Simulated {host.Frames.LastProcessedSimFrame} frame(s), current frame {host.Frames.CurrentSimFrame}");

            host.Controller.ScheduleCommand(new SimCommandEnd());
            bool ended = host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
            Console.WriteLine($"SimCommandEnd executed: {ended}; last simulated frame {host.Frames.LastProcessedSimFrame}");

            host.Stop();
            Console.WriteLine("Events the presentation saw:");
            foreach (string name in host.EventsSeen)
            {
                Console.WriteLine($"  {name}");
            }
            return advanced && ended ? 0 : 1;
        }
    }
}
