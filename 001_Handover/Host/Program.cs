using System;

namespace Handover.Host
{
    /// <summary>The host's part: starts the app and reads commands from standard input (README).</summary>
    public static class Program
    {
        public static int Main()
        {
            return new TextHost(() => new Handover.App()).Run(Console.In, Console.Out);
        }
    }
}
