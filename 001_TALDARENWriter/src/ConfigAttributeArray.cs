/*
 * Groups a named list of configuration options with a length value, in serializable form.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    [Serializable]
    public class ConfigAttributeArray
    {
        public string Name { get; set; }
        public int Len { get; set; }
        public List<ConfigAttribute> CfgAttrList = new List<ConfigAttribute>();
    }
}
