/*
 * Holds one comma-separated record as a list of field strings and gives access to its fields
 * through named locations. Parse splits the input on commas into that list. Read, Write and Modify
 * look up a location id in Locations and use its CSVLocation field as a zero-based index. ToString
 * joins the list back with commas. Process parses new input, then passes this object to each
 * registered processor in order, so each processor sees the freshly split fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PlugInContracts;

namespace CSV
{
    public class CSV : IReport, ISearchPattern
    {
        #region member fields
        
        /// <summary>
        /// Default start pattern: in multiline mode it matches a line that begins with "CSV,".
        /// </summary>
        private string _beginIndicator = "(?m)^CSV[,].*";

        private string _endIndicator = "^$";

        private List<string> _csvObject;

        /// <summary>
        /// For holding our object which stores our fields.
        /// </summary>
        public List<string> CsvObject
        {
            get { return _csvObject; }
        }
        #endregion

        #region properties
        public string BeginIndicator
        {
            get { return _beginIndicator; }
            set { _beginIndicator = value; }
        }

        public string EndIndicator
        {
            get { return _endIndicator; }
            set { _endIndicator = value; }
        }


        public string ObjectId { get; set; }

        public Dictionary<string, ILocation> Locations { get; set; }

        public string OriginalString { get; private set; }

        
        public List<IProcessor> Processors { get; set; }

        #endregion


        #region methods
        public CSV()
        {

            _csvObject = new List<string>();
            Locations = new Dictionary<string, ILocation>();

        }
        
        public ILocation CreateLocationInstance()
        {
            return new CSVLocation();
        }

        public CSV(string report, char delimiter)
        {
            _csvObject = new List<string>();
            Locations = new Dictionary<string, ILocation>();

            // The delimiter argument is not passed on; Parse always splits on a comma.
            Parse(report);
        }

        public void Parse(string input)
        {
            if (_csvObject != null)
            {
                _csvObject.Clear();
            }
            // Keeps the unsplit input available after fields have been rewritten.
            OriginalString = input;
            // For example, "CSV,1,x" gives ["CSV","1","x"], and an empty input gives one empty
            // field.
            _csvObject.AddRange(input.Split(','));
        }

        public string Read(string locationId)
        {
            string returnValue = string.Empty;

            //check if id exists in locations
                //if location id exists, then read in to string.

            if (Locations.ContainsKey(locationId))
            {
                CSVLocation location = (CSVLocation)Locations[locationId];
                // The field must be an integer string. With 3 fields, index "3" fails 3 <= 2, so
                // the empty string is returned.
                if (int.Parse(location.field) <= _csvObject.Count - 1)
                {
                    returnValue = _csvObject[int.Parse(location.field)];
                }
                

            }

            return returnValue;
        }

        public void Write(string locationId, string value)
        {
            //check if id exists
                //if id exists, then write in to the string.

            if (Locations.ContainsKey(locationId))
            {
                CSVLocation location = (CSVLocation)Locations[locationId];

            //if the index isn't out of range, attempt to write.
                if (int.Parse(location.field) <= _csvObject.Count - 1)
                {
                    // Unknown ids and indexes past the last field are skipped without notice, so a
                    // write can be dropped.
                    _csvObject[int.Parse(location.field)] = value;
                }
                
            }

                

        }

        public void Process(string input)
        {
            Parse(input);

            // Processors must be assigned before Process is called, because neither constructor
            // sets it.
            foreach (IProcessor process in Processors)
            {
                process.Execute(this);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int ndx = 0; ndx < _csvObject.Count; ndx++)
            {
                sb.Append(_csvObject[ndx]);
                // Adds a comma only between fields, so ["a","b"] becomes "a,b" with no trailing
                // comma.
                if (ndx != _csvObject.Count - 1)
                {
                    sb.Append(',');
                }
            }
            

            return sb.ToString();
        }


        public void Modify(Func<string, string> func, string location)
        {
            if (Locations.ContainsKey(location))
            {
                CSVLocation locationObj = (CSVLocation)Locations[location];
                if (int.Parse(locationObj.field) <= _csvObject.Count - 1)
                {
                    // func receives the current field value, and its result replaces that field,
                    // under the same lookup and range rules as Write.
                    _csvObject[int.Parse(locationObj.field)] = func(_csvObject[int.Parse(locationObj.field)]);
                }
                
            }

        }

        




        #endregion
    }
}
