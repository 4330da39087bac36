// Stand-in for the maker's ValvaRio library, written for this program: embedded resources and the
// icon sets. The icon sets' art is missing; every icon is a blank placeholder bitmap.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace ValvaRio.Resources {
  /// <summary>Names the embedded file that an enum member stands for.</summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class EmbeddedResourceAttribute : Attribute {
    public string FileName { get; }
    public EmbeddedResourceAttribute(string fileName) { FileName = fileName; }
  }

  /// <summary>Loads the resources of an assembly named "path.file" after the members of an enum.</summary>
  public sealed class EmbeddedResourceLoader {
    public EmbeddedResourceLoader(Assembly assembly, string resourcePath, Type resourceEnum) {
      this.assembly = assembly;
      this.resourcePath = resourcePath;
      this.resourceEnum = resourceEnum;
    }

    public byte[] Load(Enum resource) {
      using (Stream stream = Open(resource)) {
        MemoryStream buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
      }
    }

    public Icon LoadAsIcon(Enum resource) {
      using (Stream stream = Open(resource)) return new Icon(stream);
    }

    public Bitmap LoadAsImage(Enum resource) {
      return new Bitmap(new MemoryStream(Load(resource)));
    }

    private Stream Open(Enum resource) {
      if (resource.GetType() != resourceEnum) throw new ArgumentException(resource.GetType().Name, "resource");
      FieldInfo field = resourceEnum.GetField(resource.ToString());
      var attribute = (EmbeddedResourceAttribute)Attribute.GetCustomAttribute(field, typeof(EmbeddedResourceAttribute));
      string name = resourcePath + "." + attribute.FileName;
      Stream stream = assembly.GetManifestResourceStream(name);
      if (stream == null) throw new FileNotFoundException(name);
      return stream;
    }

    private readonly Assembly assembly;
    private readonly string resourcePath;
    private readonly Type resourceEnum;
  }

  public enum TangoIcon {
    DialogError, DialogWarning, DocumentOpen, EditClear, EmblemSystem, PreferencesSystem, Search32x32,
    ZoomFitBest, ZoomIn, ZoomOut
  }

  public static class TangoIconSet {
    /// <summary>A new blank 32 x 32 bitmap: placeholder art.</summary>
    public static Bitmap LoadIcon(TangoIcon icon) { return new Bitmap(32, 32); }
  }

  public enum ValvaRioIcon { ObjectAreas_, ObjectBoundaries_ }

  public static class ValvaRioIconSet {
    /// <summary>A new blank 32 x 32 bitmap: placeholder art.</summary>
    public static Bitmap LoadIcon(ValvaRioIcon icon) { return new Bitmap(32, 32); }
  }
}
