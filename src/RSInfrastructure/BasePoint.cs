using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Collection of design variables that can be categorized into a "sweet spot"
    /// and associated with a set of dependent variables from the ROM data set.
    /// </summary>
    public class BasePoint
    {
        /// <summary>
        /// ID is used to reference a design variable that is not an input variable
        /// in order to constrain it during a Predict or Tuning operation. 
        /// ID is a meaningless string at this time.
        /// </summary>
        public string ID = string.Empty;
        /// <summary>
        /// VarID is the ID of the input variable to be used in the tuning
        /// multiplier file or a Predict multiplier file for a specific set
        /// of base point variable values
        /// </summary>
        public string VarID = string.Empty;
        /// <summary>
        /// Maps the base point design variable ID to its set value.
        /// </summary>
        public Dictionary<string, double> BasePointVars;
        /// <summary>
        /// Different cases can reference the same base point. This
        /// list contains the set number for every case with the same 
        /// base point design variable values.
        /// </summary>
        public List<int> Sets = new List<int>();

        /// <summary>
        /// The constructor creates a unique ID for the BasePoint object
        /// that identifies the base point design variable used in the tuning
        /// multiplier file or a Predict multiplier file. 
        /// </summary>
        /// <param name="id">This is the ID we want to assign to the unexposed design variable.</param>
        /// <param name="varID">The varID is the base point ID that the particular engineering case corresponds to.</param>
        /// <param name="vars">Maps base point design variable id's to their values.</param>
        /// <param name="set">Which set the base point values correspond to.</param>
        public BasePoint(string id, string varID, Dictionary<string, double> vars, int set)
        {
            this.ID = id;
            this.VarID = varID;
            this.BasePointVars = vars;
            Sets.Add(set);
        }

        /// <summary>
        /// Values must match exactly with double equality, so values that differ only by rounding
        /// form separate base points. A key in vars that is missing from BasePointVars throws
        /// KeyNotFoundException. On a match the set is recorded, so this call changes the object as
        /// well as testing it.
        /// </summary>
        public bool IsEqual(int set, Dictionary<string, double> vars)
        {
            // The counts must match before the per-key loop, since the loop only checks keys from
            // vars and would miss extra keys in BasePointVars.
            if (vars.Count != BasePointVars.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, double> item in vars)
            {
                if (BasePointVars[item.Key] != item.Value)
                    return false;
            }
            if (!Sets.Contains(set))
                Sets.Add(set);
            return true;
        }     
    }
}
