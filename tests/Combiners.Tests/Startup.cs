using System;
using GlobalTypes.IVR;

namespace Combiners.Tests
{
    // What the program does once at start-up: work beside the program and load the combiners.
    internal static class Startup
    {
        static Startup()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            new AssemblyLoader();
        }

        public static void Run()
        {
        }
    }
}
