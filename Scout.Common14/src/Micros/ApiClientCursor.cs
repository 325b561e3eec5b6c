/*
 * Carries one settable list of integer check numbers, with no logic.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Scout.Common14.Micros
{
    public class ApiClientCursor
    {
        /// <summary>
        /// Defaults to null until a caller assigns a list.
        /// </summary>
        public List<int> CheckNumbersKnownAsOpen
        {
            get;
            set;
        }
    }
}
