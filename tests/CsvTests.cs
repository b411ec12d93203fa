/*
 * Checks the CSV plug-in on lines whose first field is "CSV". Locations map an id to a field
 * index, and Read, Write and Modify act through those ids. Process reparses the line and runs the
 * processors, and a missing field or id changes nothing.
 */
using System;
using System.Collections.Generic;
using PlugInContracts;
using Xunit;

namespace Tests
{
    public class CsvTests
    {
        private class Appender : IProcessor
        {
            private readonly string _suffix;

            public Appender(string suffix)
            {
                _suffix = suffix;
            }

            public void Execute(IReport report)
            {
                report.Modify(value => value + _suffix, "second");
            }
        }

        private static CSV.CSV PlugIn(string line)
        {
            CSV.CSV csv = new CSV.CSV();
            // "second" points at index 1, just after the "CSV" tag; "far" points at index 9,
            // beyond every line here; "bad" has an index that is not a number.
            string[][] locations = { new[] { "second", "1" }, new[] { "far", "9" }, new[] { "bad", "x" } };
            foreach (string[] l in locations)
            {
                CSV.CSVLocation location = (CSV.CSVLocation)csv.CreateLocationInstance();
                location.id = l[0];
                location.field = l[1];
                csv.Locations.Add(location.id, location);
            }
            csv.Parse(line);
            return csv;
        }

        [Fact]
        public void ReadsWritesAndModifiesByLocation()
        {
            CSV.CSV csv = PlugIn("CSV,a,b");
            Assert.Equal("a", csv.Read("second"));
            csv.Write("second", "z");
            csv.Modify(value => value + "!", "second");
            Assert.Equal("z!", csv.Read("second"));
            Assert.Equal("CSV,z!,b", csv.ToString());
        }

        [Fact]
        public void ProcessRunsProcessorsInOrderOnEachNewLine()
        {
            CSV.CSV csv = PlugIn("CSV,old,old");
            csv.Processors = new List<IProcessor> { new Appender("1"), new Appender("2") };
            // Trace: the line is parsed afresh into a and b; Appender 1 makes a1, then Appender 2
            // makes a12, so list order is run order.
            csv.Process("CSV,a,b");
            Assert.Equal("CSV,a12,b", csv.ToString());
            // Processing starts from the new line, not from the last result, and a line with one
            // field fewer still works.
            csv.Process("CSV,c");
            Assert.Equal("CSV,c12", csv.ToString());
            Assert.Equal("CSV,c", csv.OriginalString);
        }

        [Fact]
        public void IndexPastTheEndOrUnknownLocationLeavesTheLine()
        {
            CSV.CSV csv = PlugIn("CSV,a,b");
            Assert.Equal("", csv.Read("far"));
            Assert.Equal("", csv.Read("unknown"));
            csv.Write("far", "z");
            csv.Write("unknown", "z");
            // The throwing function proves that Modify never calls it when the field is past the
            // end.
            csv.Modify(value => throw new InvalidOperationException(), "far");
            Assert.Equal("CSV,a,b", csv.ToString());
        }

        [Fact]
        public void FieldIndexThatIsNotANumberThrows()
        {
            // Parse succeeds, and the failure waits for the first Read of that location.
            Assert.Throws<FormatException>(() => PlugIn("CSV,a").Read("bad"));
        }
    }
}
