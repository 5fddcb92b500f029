// Stand-in for NI's host programs, which are not on this machine: InstrumentStudio.exe, and, copied under the
// launcher's file name into a folder of its own, the legacy soft front panel. It only prints its own file name,
// then each argument that it was given, one a line.
using System;

namespace NationalInstruments.InstrumentStudio.Stub
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(typeof(Program).Assembly.Location);
            foreach (var argument in args)
            {
                Console.WriteLine(argument);
            }
        }
    }
}
