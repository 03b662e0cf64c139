/*
 * Pairs one template variable with an array of its values, both exposed as plain settable
 * properties.
 */
using System.Xml.Serialization;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class ROMVarValueSet
    {
        private ROMVariable _Var;
        private double[] _Values;

        public ROMVarValueSet(ROMVariable var, int count = 0)
        {
            this._Var = var;
            // A count of zero or less, the default included, leaves Values null rather than an
            // empty array; a positive count gives an array of zeros.
            if (count > 0)
            {
                this._Values = new double[count];
            }
            else
            {
                this._Values = null;
            }

        }

        public ROMVariable Var
        {
            get { return this._Var; }
            set { this._Var = value; }
        }

        public double[] Values
        {
            get { return this._Values; }
            set { this._Values = value; }
        }
    }
}
