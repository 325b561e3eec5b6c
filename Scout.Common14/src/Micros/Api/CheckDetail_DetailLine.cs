/*
 * Plain data shapes for one check detail line, holding its type and name, plus a container
 * wrapping one line.
 */
using System.Xml.Serialization;

namespace Scout.Common14.Micros.Api
{
    public class CheckDetail_DetailLineContainer
    {
        public CheckDetail_DetailLine DetailLine { get; set; }
    }

    public class CheckDetail_DetailLine
    {
        public string DetailType { get; set; }
        public string Name { get; set; }
    }
}
