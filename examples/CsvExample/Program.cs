/*
 * Reads a report file and, for each line matching the plug-in's begin pattern, parses it,
 * upper-cases one field through the processor chain and prints that field beside the rebuilt line.
 * The location id "field" ties Main's registration to the processor's Modify call, so both must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using PlugInContracts;

namespace CsvExample
{
    /// <summary>
    /// The host's own processor: upper-cases the field at the location "field".
    /// </summary>
    class UpperCaseProcessor : IProcessor
    {
        public void Execute(IReport report)
        {
            report.Modify(value => value.ToUpperInvariant(), "field");
        }
    }

    class Program
    {
        // CsvExample.exe <report file> <field index>
        static void Main(string[] args)
        {
            CSV.CSV plugIn = new CSV.CSV();
            CSV.CSVLocation location = (CSV.CSVLocation)plugIn.CreateLocationInstance();
            location.id = "field";
            location.field = args[1];
            plugIn.Locations.Add(location.id, location);
            plugIn.Processors = new List<IProcessor> { new UpperCaseProcessor() };

            foreach (string line in File.ReadAllLines(args[0]))
            {
                // Other lines, such as headers, never reach Process.
                if (Regex.IsMatch(line, plugIn.BeginIndicator))
                {
                    plugIn.Process(line);
                    Console.WriteLine("{0}: {1}", plugIn.Read(location.id), plugIn.ToString());
                }
            }
        }
    }
}
