/*
 * Holds a pipe as a list of ISource and a list of IDestination.
 */
using System.Collections.Generic;

namespace Scout.Common14.Pipe
{
    public class Pipe
    {
        public List<ISource> Sources { get; set; }
        public List<IDestination> Destinations { get; set; }
    }
}
