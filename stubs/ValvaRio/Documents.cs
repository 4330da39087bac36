// Stand-in for the maker's ValvaRio library, written for this program: links, the recent file
// history and the base of XML files.
using System;
using System.Xml;
using ValvaRio.Collections;

namespace ValvaRio.Documents {
  public struct Link {
    public string Text { get; set; }
    public string Url { get; set; }
    public Link(string text, string url) { Text = text; Url = url; }
    public static Link Empty { get { return new Link("", ""); } }
    public bool IsEmpty { get { return string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Url); } }
  }

  public sealed class LinkEventArgs : EventArgs {
    public Link Link { get; }
    public LinkEventArgs(Link link) { Link = link; }
  }

  public delegate void LinkEventHandler(object sender, LinkEventArgs e);

  /// <summary>Recently opened documents, newest first.</summary>
  public sealed class DocumentHistory : Collection<Link> {
    public const int MaximumCount = 10;

    /// <summary>Records an opened document: it moves to the front, no Url is listed twice, and the oldest beyond ten drop out.</summary>
    public void Record(Link link) {
      for (int i = Count - 1; i >= 0; i--)
        if (string.Equals(this[i].Url, link.Url, StringComparison.OrdinalIgnoreCase)) RemoveAt(i);
      Insert(0, link);
      while (Count > MaximumCount) RemoveAt(Count - 1);
    }
  }

  /// <summary>Helpers for files stored as XML documents.</summary>
  public abstract class XmlFileBase {
    /// <summary>Creates the root element of <paramref name="document"/>.</summary>
    protected static XmlNode CreateNode(string name, XmlDocument document) {
      return document.AppendChild(document.CreateElement(name));
    }

    protected static XmlNode CreateNode(string name, XmlDocument document, XmlNode parent) {
      return parent.AppendChild(document.CreateElement(name));
    }

    protected static XmlNode CreateNode(string name, string text, XmlDocument document, XmlNode parent) {
      XmlNode node = CreateNode(name, document, parent);
      node.InnerText = text;
      return node;
    }

    protected static void CreateAttribute(string name, string value, XmlDocument document, XmlNode node) {
      XmlAttribute attribute = document.CreateAttribute(name);
      attribute.Value = value;
      node.Attributes.Append(attribute);
    }

    /// <summary>The text of the child named <paramref name="name"/>; a missing child throws.</summary>
    protected static string ReadNode(string name, XmlNode parent) {
      return parent.SelectSingleNode(name).InnerText;
    }

    /// <summary>The value of an attribute, or null when the node has none of that name.</summary>
    protected static string ReadAttribute(string name, XmlNode node) {
      XmlAttribute attribute = node.Attributes[name];
      return attribute == null ? null : attribute.Value;
    }
  }
}
