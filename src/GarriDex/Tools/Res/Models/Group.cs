/*
 * A named resource group whose Items are excluded from JSON. Only Keys, the item names joined with
 * commas (for example "a,b"), is serialized in their place.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarriDex.Tools.Res.Models
{
    class Group
    {
        public string Name
        {
            get;
            set;
        }

        public string Keys
        {
            get
            {
                return string.Join(",", from i in Items select i.Name);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public List<ResItem> Items
        {
            get;
            set;
        }
    }
}
