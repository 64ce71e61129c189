/*
 * Pairs an isInstall flag with a list of items, each holding name, packname, appName, icon and
 * isSearch.
 */
using System.Collections.Generic;

namespace ValdeTec.Api.Model
{
    public class ImeInfoBack
    {
        public bool isInstall { get; set; }
        /// <summary>
        /// A field, not a property, and it starts as an empty list.
        /// </summary>
        public List<ImeItemBack> ImeItems = new List<ImeItemBack>();
    }

    public class ImeItemBack
    {
        public string name { get; set; }
        public string packname { get; set; }
        public string appName { get; set; }
        public string icon { get; set; }
        public bool isSearch { get; set; }
    }
}
