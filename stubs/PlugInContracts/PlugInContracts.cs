// Stand-in for PlugInContracts, the contract assembly of the host program that loads report
// plug-ins such as CSV: only the members that CSV implements and a host calls.
using System;
using System.Collections.Generic;

namespace PlugInContracts
{
    public interface IReport
    {
        string ObjectId { get; set; }
        Dictionary<string, ILocation> Locations { get; set; }
        string OriginalString { get; }
        List<IProcessor> Processors { get; set; }
        ILocation CreateLocationInstance();
        void Parse(string input);
        string Read(string locationId);
        void Write(string locationId, string value);
        void Modify(Func<string, string> func, string location);
        void Process(string input);
    }

    public interface ISearchPattern
    {
        string BeginIndicator { get; set; }
        string EndIndicator { get; set; }
    }

    public interface ILocation
    {
        string id { get; set; }
    }

    public interface IProcessor
    {
        void Execute(IReport report);
    }
}
