// Stand-ins of the hosts the tablet talks to: `cloud` (the Ixvavo cloud web service),
// `board <type>` (the four computer boards), `camera` (the Sony action camera's JSON-RPC API).
using System;

namespace Hosts
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            string[] rest = args.Length > 0 ? args[1..] : args;
            switch (command)
            {
                case "cloud": return CloudHost.Run(rest);
                case "board": return BoardHost.Run(rest);
                case "camera": return CameraHost.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Hosts cloud|board <seatrac|seamodem|evologics|wsense>|camera [options]");
                    return 2;
            }
        }
    }
}
