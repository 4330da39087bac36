// Stand-in for the maker's ValvaRio library, written for this program: names the namespace
// ValvaRio.Xml that the program's toolbar imports; XmlFileBase uses it to read a node's children.
using System.Xml;

namespace ValvaRio.Xml {
  internal static class XmlNodes {
    internal static XmlNode Child(XmlNode parent, string name) { return parent.SelectSingleNode(name); }
  }
}
