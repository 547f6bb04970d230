/*
 * Top-level resource model holding the resource and group lists. Root is excluded from JSON, so it
 * exists only in memory.
 */
using System.Collections.Generic;

namespace GarriDex.Tools.Res.Models
{
    class ResourceFile
    {
        public List<ResItem> Resources
        {
            get;
            set;
        }

        public List<Group> Groups
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Root
        {
            get;
            set;
        }
    }
}
