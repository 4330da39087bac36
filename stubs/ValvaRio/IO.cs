// Stand-in for the maker's ValvaRio library, written for this program: file name helpers.
namespace ValvaRio.IO {
  public static class Io {
    /// <summary>The file name without folder and extension; both kinds of slash separate folders.</summary>
    public static string GetNameFromFilename(string path) {
      string name = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
      int dot = name.LastIndexOf('.');
      return dot > 0 ? name.Substring(0, dot) : name;
    }
  }
}
