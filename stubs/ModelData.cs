/*
 * Stand-in for the simulation engine's result data: entity types, their entities and variables,
 * and each entity's values laid end to end with the offset where each variable begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace VE_Primitives
{
    public class PM_ModelData
    {
        public Dictionary<string, PM_EntityTypeData> EntityTypes { get; set; } = new Dictionary<string, PM_EntityTypeData>();

        [JsonIgnore]
        public string[] EntityTypeNames => this.EntityTypes.Keys.ToArray();

        public PM_EntityTypeData GetEntityTypeData(string name)
        {
            return this.EntityTypes.TryGetValue(name, out PM_EntityTypeData typeData) ? typeData : null;
        }
    }

    public class PM_EntityTypeData
    {
        public string[] EntityNames { get; set; }
        public PM_EntityData[] Entities { get; set; }
        public string[] VariableNames { get; set; }

        public PM_EntityData GetEntityData(string entityName)
        {
            int index = Array.IndexOf(this.EntityNames, entityName);
            return index < 0 ? null : this.Entities[index];
        }

        public int? GetVariableIndex(string variableName)
        {
            int index = Array.IndexOf(this.VariableNames, variableName);
            return index < 0 ? (int?)null : index;
        }
    }

    public class PM_EntityData
    {
        public int[] ResultOffsets { get; set; }
        public double[] ResultValues { get; set; }
        public int ActiveStart { get; set; }
        public int ActiveEnd { get; set; }
    }
}
