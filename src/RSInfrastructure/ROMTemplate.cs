using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelneLia.Artemis.RSInfrastructure
{
    /// <summary>
    /// One reactor template. Deserialized alone from a &lt;template&gt; element, or as an item of
    /// ROMCatalog.
    /// </summary>
    [XmlRootAttribute("template")]
    public class ROMTemplate
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        [XmlAttribute("category")]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the feeds.
        /// </summary>
        /// <value>The feeds.</value>
        [XmlArray("feeds")]
        [XmlArrayItem("feed")]
        public ROMStream[] Feeds { get; set; }

        /// <summary>
        /// Gets or sets the products.
        /// </summary>
        /// <value>The products.</value>
        [XmlArray("products")]
        [XmlArrayItem("product")]
        public ROMStream[] Products { get; set; }

        /// <summary>
        /// Gets or sets the vars.
        /// </summary>
        /// <value>The vars.</value>
        [XmlElement("vars")]
        public ROMVarSet Vars { get; set; }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        [XmlArray("attributes")]
        [XmlArrayItem("attr")]
        public ROMAttribute[] Attributes { get; set; }

        /// <summary>
        /// Gets or sets the equipment sections.
        /// </summary>
        /// <value>The equipment sections.</value>
        [XmlArray("equipsections")]
        [XmlArrayItem("equipsection")]
        public ROMEquipmentSection[] EquipmentSections { get; set; }

        /// <summary>
        /// Gets the ROM variables.
        /// </summary>
        /// <param name="portID">Port Type as Input, Output or Constants.</param>
        /// <param name="attrSpecs">Attribute spec objects.</param>
        /// <returns></returns>
        public ROMVariable[] GetROMVariables(string portID, ROMAttributeSpec[] attrSpecs)
        {
            // An unknown portID leaves the list empty, so the result is an empty array. Throws
            // when portID is null.
            List<ROMVariable> varList = new List<ROMVariable>();
            // Case-insensitive here, unlike GetBasisEquivalent, which needs upper-case port names.
            if (portID.ToUpper() == "INPUT")
            {
                // Throws when the matching var array is null, for example when the element is
                // absent from the template XML.
                varList = this.Vars.InputVars.ToList();
            }
            else if (portID.ToUpper() == "OUTPUT")
            {
                varList = this.Vars.OutputVars.ToList();
            }
            else if (portID.ToUpper() == "CONSTANTS")
            {
                varList = this.Vars.ConVars.ToList();
            }

            // Each spec removes the variables tied to its attribute (matched case-sensitively)
            // whose value differs (compared case-insensitively). Variables tied to no listed
            // attribute are kept. Throws when attrSpecs is null.
            for (int idx = 0; idx < attrSpecs.Length; idx++)
            {
                ROMAttributeSpec attrSpec = attrSpecs[idx];
                // Removal is deferred because removing from varList inside the foreach would
                // invalidate the enumerator.
                List<ROMVariable> tempRemoveList = new List<ROMVariable>();
                foreach (ROMVariable romVar in varList)
                {
                    if (string.Equals(romVar.Attr, attrSpec.AttributeID) && !string.Equals(romVar.AttrValue, attrSpec.AttributeValue, StringComparison.OrdinalIgnoreCase))
                    {
                        tempRemoveList.Add(romVar);
                    }
                }
                foreach (ROMVariable removeVar in tempRemoveList)
                {
                    varList.Remove(removeVar);
                }
            }

            // Returns a new array. The template arrays are not modified.
            return varList.ToArray();
        }

        /// <summary>
        /// Gets the indep vars.
        /// </summary>
        /// <returns></returns>
        public ROMVariable[] GetIndepVars()
        {
            // Independent network variables are the input vars flagged nn, in template order.
            return GetNNVars(this.Vars.InputVars);
        }

        /// <summary>
        /// Gets the dep vars.
        /// </summary>
        /// <returns></returns>
        public ROMVariable[] GetDepVars()
        {
            // Outputs come first, then internals. Both arrays must be non-null.
            ROMVariable[] nnOutputVars = GetNNVars(this.Vars.OutputVars);
            ROMVariable[] nnInternalVars = GetNNVars(this.Vars.InternalVars);

            // For example, 3 NN outputs and 2 NN internals give 5 entries, with the internals at
            // indices 3 to 4.
            ROMVariable[] depVars = new ROMVariable[nnOutputVars.Length + nnInternalVars.Length];

            nnOutputVars.CopyTo(depVars, 0);
            nnInternalVars.CopyTo(depVars, nnOutputVars.Length);
            return depVars;
        }

        /// <summary>
        /// Rebuilds the dependent list on every call. Matching is exact and case-sensitive.
        /// </summary>
        public bool IsNNDepVar(string id)
        {
            bool isNNDep = false;
            ROMVariable[] varArray = GetDepVars();
            for (int i = 0; i < varArray.Length; i++)
            {
                if (id == varArray[i].ID)
                {
                    isNNDep = true;
                    break;
                }
            }
            return isNNDep;
        }

        /// <summary>
        /// Rebuilds the independent list on every call. Matching is exact and case-sensitive.
        /// </summary>
        public bool IsNNIndepVar(string id)
        {
            bool isNNIndep = false;
            ROMVariable[] varArray = GetIndepVars();
            for (int i = 0; i < varArray.Length; i++)
            {
                if (id == varArray[i].ID)
                {
                    isNNIndep = true;
                    break;
                }
            }
            return isNNIndep;
        }

        /// <summary>
        /// Gets the NN vars.
        /// </summary>
        /// <param name="varArray">The var array.</param>
        /// <returns></returns>
        public ROMVariable[] GetNNVars(ROMVariable[] varArray)
        {
            // Keeps the input order. Throws when varArray is null.
            List<ROMVariable> nnList = new List<ROMVariable>();

            for (int idx = 0; idx < varArray.Length; idx++)
            {
                if (varArray[idx].NN)
                {
                    nnList.Add(varArray[idx]);
                }
            }
            return nnList.ToArray();
        }

        /// <summary>
        /// Gets the input variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetInputVariable(string id)
        {
            return GetVariable(id, this.Vars.InputVars);
        }

        /// <summary>
        /// Gets the output variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetOutputVariable(string id)
        {
            return GetVariable(id, this.Vars.OutputVars);
        }

        /// <summary>
        /// Gets the constant variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetConstantVariable(string id)
        {
            return GetVariable(id, this.Vars.ConVars);
        }

        /// <summary>
        /// Gets the internal variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetInternalVariable(string id)
        {
            return GetVariable(id, this.Vars.InternalVars);
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetVariable(string id)
        {
            // Search order is inputs, outputs, internals, then constants. The first array holding
            // the ID wins, and all four arrays must be non-null.
            ROMVariable romVar = GetInputVariable(id);
            if (romVar != null)
            {
                return romVar;
            }
            romVar = GetOutputVariable(id);
            if (romVar != null)
            {
                return romVar;
            }
            romVar = GetInternalVariable(id);
            if (romVar != null)
            {
                return romVar;
            }
            romVar = GetConstantVariable(id);
            return romVar;
        }

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="romArray">The ROM array.</param>
        /// <returns></returns>
        private ROMVariable GetVariable(string id, ROMVariable[] romArray)
        {
            ROMVariable rom = null;
            // Linear search with an exact, case-sensitive match. The first duplicate wins, and
            // null means not found.
            for (int idx = 0; idx < romArray.Length; idx++)
            {
                if (romArray[idx].ID == id)
                {
                    rom = romArray[idx];
                    break;
                }
            }
            return rom;
        }

        /// <summary>
        /// Gets the indep variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetIndepVariable(string id)
        {
            // Null when the ID exists but is not flagged nn.
            ROMVariable variable = GetVariable(id, GetIndepVars());
            return variable;
        }

        /// <summary>
        /// Gets the dep variable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ROMVariable GetDepVariable(string id)
        {
            // Covers NN outputs and NN internals only.
            ROMVariable variable = GetVariable(id, GetDepVars());
            return variable;
        }

        /// <summary>
        /// Gets the basis equivalent.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <param name="portID">The port ID.</param>
        /// <param name="attrValue">The attribute value.</param>
        /// <returns></returns>
        public ROMVariable GetBasisEquivalent(string varID, string portID, string attrValue)
        {
            ROMVariable romVar = null;
            // Port names are compared case-sensitively. Lower-case names or anything else return
            // null, and internal vars are not covered.
            if (portID == "INPUT")
            {
                romVar = GetBasisEquivalent(varID, this.Vars.InputVars, attrValue);
            }
            else if(portID == "OUTPUT")
            {
                romVar = GetBasisEquivalent(varID, this.Vars.OutputVars, attrValue);
            }
            else if(portID == "CONSTANTS")
            {
                romVar = GetBasisEquivalent(varID, this.Vars.ConVars, attrValue);
            }
            return romVar;
        }

        /// <summary>
        /// Gets the basis equivalent.
        /// </summary>
        /// <param name="varID">The var ID.</param>
        /// <param name="varArray">The var array.</param>
        /// <param name="basis">The basis.</param>
        /// <returns></returns>
        public ROMVariable GetBasisEquivalent(string varID, ROMVariable[] varArray, string basis)
        {
            // Returns null only when varID is not in varArray. If no variable matches the
            // requested basis, the original variable comes back unchanged.
            ROMVariable expectedVar = GetVariable(varID, varArray);
            if (expectedVar == null)
            {
                return expectedVar;
            }

            // The attribute name of the original variable. The match must share it.
            string attrValue = expectedVar.Attr;
            string varAttrValue = expectedVar.AttrValue;
            

            //get variable equivalent for different basis
            if (varAttrValue == "VOLUME")
            {
                //get the mass basis variable
                varID = varID.Replace("VOL", "MASS");
            }
            else if (varAttrValue == "MOLAR")
            {
                // Every "MOL" in the ID becomes "MASS", not only the first. Variables on any other
                // basis keep their ID, so the search then needs the same ID with the requested
                // basis.
                varID = varID.Replace("MOL", "MASS");
            }

            for (int idx = 0; idx < varArray.Length; idx++)
            {
                ROMVariable tempVar = varArray[idx];
                // All three must match exactly: same attribute name, requested basis as AttrValue,
                // and the rewritten ID.
                if (tempVar.Attr == attrValue && tempVar.AttrValue == basis && tempVar.ID == varID)
                {
                    expectedVar = tempVar;
                    break;
                }
            }

            return expectedVar;
        }
    }

    /// <summary>
    /// ROM Template Catalog
    /// </summary>
    [XmlRootAttribute("rom")]  
    public class ROMCatalog
    {
        /// <summary>
        /// Category list of the catalog, read from &lt;templatecategories&gt;.
        /// </summary>
        [XmlArray("templatecategories")]
        [XmlArrayItem("templatecategory")]
        public ROMCategory[] ROMCategories
        {
            get;
            set;
        }
        /// <summary>
        /// All templates, read from &lt;templates&gt;. The lookups below throw when this array is
        /// absent.
        /// </summary>
        [XmlArray("templates")]
        [XmlArrayItem("template")]
        public ROMTemplate[] Templates
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the template ID.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        public string[] GetTemplateIDs(string category)
        {
            List<string> templateIDList = new List<string>();
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                ROMTemplate template = this.Templates[idx];
                // Exact, case-sensitive category match. Returns an empty array when nothing
                // matches.
                if (template.Category == category)
                {
                    templateIDList.Add(template.ID);
                }
            }
            return templateIDList.ToArray();
        }

        /// <summary>
        /// Gets the input vars.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMVariable[] GetInputVars(string templateID)
        {
            // An unknown ID, or an empty catalog, gives null, as ROMTemplateHelper.GetTemplate does.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            // Returns the template's own array, not a copy.
            return rt.Vars.InputVars;
        }

        /// <summary>
        /// Gets the output vars.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMVariable[] GetOutputVars(string templateID)
        {
            // Same lookup as GetInputVars: an unknown ID gives null.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            return rt.Vars.OutputVars;
        }

        /// <summary>
        /// Gets the constant vars.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMVariable[] GetConstantVars(string templateID)
        {
            // Same lookup as GetInputVars: an unknown ID gives null.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            return rt.Vars.ConVars;
        }

        /// <summary>
        /// Gets the dep vars.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMVariable[] GetDepVars(string templateID)
        {
            // Same lookup as GetInputVars: an unknown ID gives null.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            // Only NN output vars are returned. Unlike ROMTemplate.GetDepVars, internal vars are
            // left out.
            List<ROMVariable> varList = new List<ROMVariable>();
            for (int idx = 0; idx < rt.Vars.OutputVars.Length; idx++)
            {
                ROMVariable rv = rt.Vars.OutputVars[idx];
                if (rv.NN)
                {
                    varList.Add(rv);
                }
            }
            return varList.ToArray();
        }

        /// <summary>
        /// Gets the indep vars.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMVariable[] GetIndepVars(string templateID)
        {
            // Same lookup as GetInputVars: an unknown ID gives null.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            List<ROMVariable> varList = new List<ROMVariable>();
            for (int idx = 0; idx < rt.Vars.InputVars.Length; idx++)
            {
                ROMVariable rv = rt.Vars.InputVars[idx];
                if (rv.NN)
                {
                    varList.Add(rv);
                }
            }
            return varList.ToArray();
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <param name="templateID">The template ID.</param>
        /// <returns></returns>
        public ROMAttribute[] GetAttributes(string templateID)
        {
            // Same lookup as GetInputVars: an unknown ID gives null.
            ROMTemplate rt = null;
            for (int idx = 0; idx < this.Templates.Length; idx++)
            {
                rt = this.Templates[idx];
                if (rt.ID == templateID)
                {
                    break;
                }
            }
            if (rt == null || rt.ID != templateID)
            {
                return null;
            }
            return rt.Attributes;
        }
    }

    /// <summary>
    /// ROM Sequence Category 
    /// </summary>
    public class ROMCategory
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }
    }

    /// <summary>
    /// ROM Sequence Attribute
    /// </summary>
    public class ROMAttribute
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        [XmlAttribute("defaultvalue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [XmlAttribute("displayname")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        [XmlArray("values")]
        [XmlArrayItem("value")]
        public ROMAttributeValue[] Values { get; set; }
    }

    /// <summary>
    /// ROM Sequence Attribute Value
    /// </summary>
    public class ROMAttributeValue
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
