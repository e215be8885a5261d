using System;

namespace Handover.Host
{
    /// <summary>The host's part: starts the app and reads commands from standard input (README).</summary>
    public static class Program
    {
        public static int Main()
        {
            Otp.OtpServer.Start(); // the SMS gateway and OTP service stand-in (stubs/Otp) on a loopback port; the settings point at it
            return new TextHost(() => new Handover.App()).Run(Console.In, Console.Out);
        }
    }
}
