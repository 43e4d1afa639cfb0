/*
 * Command-line entry: it returns 2 unless given exactly a report class name and a filter file
 * path, otherwise prints the grid from Host.Run and returns 0.
 */
using System;
using System.IO;

namespace ReportExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <ReportClass> <filter.json>");
                return 2;
            }
            Console.Write(Host.Run(args[0], File.ReadAllText(args[1])));
            return 0;
        }
    }
}
