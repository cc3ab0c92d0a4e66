/*
 * Runs the Service until the console gets Ctrl+C or the process exits, and stops it in either
 * case.
 */
using System;

namespace AcombaService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var service = new Service();
            Console.CancelKeyPress += (sender, e) => service.Stop();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => service.Stop();
            service.Start();
        }
    }
}
