/*
 * Plain data holder pairing a name with a version string.
 */
using System;
using Newtonsoft.Json;

namespace Scout.Common14
{
    public class POSInfoDirective
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
