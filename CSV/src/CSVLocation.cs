/*
 * Names one CSV field position; field holds the index text that CSV parses.
 */
using PlugInContracts;

namespace CSV
{
    public class CSVLocation : ILocation
    {

        public string id { get; set; }

        public string field { get; set; }


        public CSVLocation()
        {
            
        }

    }
}
