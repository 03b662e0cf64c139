using System.Collections.Generic;
using System.Linq;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// Goes through a data set and groups the design variable values
    /// into sets of design variables each of which is assigned an ID.
    /// Information about all such sets of design variable values is
    /// contained and accessible within this class.
    /// </summary>
    public class BasePointTable
    {
        private ROMDataSet _dataset;
        public ROMDataSet DataSet 
        {
            get { return _dataset; } 
        }
        private Dictionary<string, List<BasePoint>> _basePoints = new Dictionary<string,List<BasePoint>>();

        /// <summary>
        /// Returns null, not an empty list, for an input variable that was not in the data set.
        /// </summary>
        public List<BasePoint> GetBasePoints(string inputVar)
        {
            if (_basePoints.ContainsKey(inputVar))
            {
                return _basePoints[inputVar];
            }
            return null;
        }
        /// <summary>  Very simple routine for now.  
        /// If we ever get fancier, then make this a lookup with a hashtable
        /// </summary>
        /// <param name="inputVar"></param>
        /// <param name="basePointID"></param>
        /// <returns></returns>
        public BasePoint GetBasePointByID(string inputVar, string basePointID) 
        {
            BasePoint ret = null;
            List<BasePoint> bps = GetBasePoints(inputVar);
            if (bps == null)
                return ret;
            for (int i = 0; i < bps.Count; i++)
            {
                if (bps[i].ID == basePointID)
                {
                    ret = bps[i];
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Grouping runs once here, so later changes to the data set are not reflected.
        /// </summary>
        public BasePointTable(ROMDataSet dataset) 
        {
            _dataset = dataset;
            IdentifyAllBasePoints();
        }

        /// <summary>  Match up the basepoints with each input independent var
        /// </summary>
        private void IdentifyAllBasePoints()
        {
            // A null data set or input array leaves the table empty, and every lookup then returns
            // null.
            if (_dataset == null || _dataset.Inputs == null)
                return;
            for (int i = 0; i < _dataset.Inputs.Length; i++)
            {
                // Each input variable gets its own grouping, because the variable being varied is
                // left out of the compared values.
                _basePoints[_dataset.Inputs[i].ID] = IdentifyBasePoints(_dataset.Inputs[i].ID);
            }
        }

        /// <summary>  For the particular inputVar, go through 
        /// each of the DataSetVariables, group them into base points.
        /// Each base point will have VarValues (values of ROMVariables).
        /// </summary>
        /// <param name="inputVar">Identifies the input variable for which to identify base points</param>
        /// <returns></returns>
        private List<BasePoint> IdentifyBasePoints(string inputVar)
        {
            List<BasePoint> ret = new List<BasePoint>();
            int count = _dataset.RecordCount;
            int basePointID = 0;
            for (int i = 0; i < count; i++) //for every engineering case
            {
                bool found = false;
                Dictionary<string, double> values = new Dictionary<string, double>();

                //dependent variables should have 'set' and base point variables (taken from exposed independent vars) in common, so
                int set = _dataset.Inputs[0].VarValues[i].Set;
                for (int j = 0; j < _dataset.Inputs.Length; j++) //for every input independent variable
                {
                    DataSetVariable independentVar = _dataset.Inputs[j];
                    if (independentVar.ID == inputVar)
                        continue;
                    values[independentVar.ID] = independentVar.VarValues[i].Value;
                }

                //We have to check each base point to see if the exposed variable values match, so go through each base point and
                //compare values.
                foreach (BasePoint basePoint in ret)
                {
                    // The first matching base point takes the record, so records with equal
                    // remaining values share a single point and their sets are merged.
                    found = basePoint.IsEqual(set, values);
                    if (found)
                        break;
                }
                if (found == false)
                {
                    // IDs count from 1 within each input. For example, input "T" gives "T1", "T2"
                    // in first-seen order, so reordering records renumbers them.
                    basePointID++;
                    BasePoint bp = new BasePoint(inputVar + basePointID.ToString(), inputVar, values, set);
                    ret.Add(bp);
                }
            }

            return ret;
        }
    }
}
