// Stand-in for the maker's ValvaRio library, written for this program: languages and string tables.
using System.Collections.Generic;
using System.Text;

namespace ValvaRio.Globalization {
  public enum Language { Default, Automatic, English, German }

  /// <summary>A string table read from UTF-8 text with one Key=Value a line.</summary>
  public sealed class LanguagePack {
    /// <summary>The text of <paramref name="key"/>; a missing key gives the key itself.</summary>
    public string this[string key] {
      get { string value; return strings.TryGetValue(key, out value) ? value : key; }
    }

    public static LanguagePack FromBuffer(byte[] buffer) {
      LanguagePack pack = new LanguagePack();
      foreach (string line in Encoding.UTF8.GetString(buffer).TrimStart('\uFEFF').Split('\n')) {
        int separator = line.IndexOf('=');
        if (separator > 0) pack.strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r');
      }
      return pack;
    }

    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
  }
}
