// Stand-in for the maker's ValvaRio library, written for this program: argument checks,
// assembly redirection and the process-wide icon, title and user interface language.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using ValvaRio.Globalization;

namespace ValvaRio {
  public static class Accessory {
    /// <summary>Icon of the program's windows and dialogs.</summary>
    public static Icon Icon { get; set; }
    /// <summary>Caption of the program's message dialogs.</summary>
    public static string Title { get; set; }
    public static event EventHandler LanguageChanged;

    /// <summary>The user interface language; Automatic and Default read as German or English after the current UI culture.</summary>
    public static Language Language {
      get {
        if (language == Language.English || language == Language.German) return language;
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? Language.German : Language.English;
      }
      set {
        if (language == value) return;
        language = value;
        LanguageChanged?.Invoke(null, EventArgs.Empty);
      }
    }

    public static void EnsureNotNull(string name, object value) {
      if (value == null) throw new ArgumentNullException(name);
    }

    /// <summary>Resolves assemblies that fail to load from <paramref name="folder"/> (name.dll or name.exe).</summary>
    public static void RedirectAssemblyBinding(string folder) {
      AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
        string name = new AssemblyName(e.Name).Name;
        foreach (string extension in new[] { ".dll", ".exe" }) {
          string path = Path.Combine(folder, name + extension);
          if (File.Exists(path)) return Assembly.LoadFrom(path);
        }
        return null;
      };
    }

    private static Language language = Language.Default;
  }
}
