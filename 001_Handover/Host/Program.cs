using System;

namespace Handover.Host
{
    /// <summary>The host's part: starts the app and reads commands from standard input (README).</summary>
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine("The Handover app does not start yet: its pages are not in the build (README).");
            return 0;
        }
    }
}
