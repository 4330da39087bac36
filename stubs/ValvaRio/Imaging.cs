// Stand-in for the maker's ValvaRio library, written for this program: image files, their formats,
// the GDI+ formats, mouse modifier keys and the analysis process interface.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValvaRio.Collections;
using ValvaRio.Imaging.Segmentation;

namespace ValvaRio.Imaging {
  /// <summary>An image opened from a url.</summary>
  public interface IImageFile : IDisposable {
    string Name { get; }
    string Url { get; }
    Bitmap Bitmap { get; }
  }

  /// <summary>A file format: its name, its file extensions (".png") and how to open a url.</summary>
  public sealed class ImageFormatInfo {
    public string Name { get; }
    public string[] Extensions { get; }

    public ImageFormatInfo(string name, string[] extensions, Func<string, IImageFile> open) {
      Accessory.EnsureNotNull("open", open);
      Name = name;
      Extensions = extensions;
      this.open = open;
    }

    /// <summary>True when the url ends in one of the extensions, in any case.</summary>
    public bool IsFormatOf(string url) {
      return Extensions.Any(e => url.EndsWith(e, StringComparison.OrdinalIgnoreCase));
    }

    public IImageFile Open(string url) { return open(url); }

    private readonly Func<string, IImageFile> open;
  }

  /// <summary>An image file that GDI+ reads: BMP, PNG, JPEG, GIF and TIFF.</summary>
  public sealed class GdiImageFile : IImageFile {
    public static readonly ImageFormatInfo[] Formats = {
      Format("BMP", ".bmp"), Format("PNG", ".png"), Format("JPEG", ".jpg", ".jpeg"), Format("GIF", ".gif"),
      Format("TIFF", ".tif", ".tiff")
    };

    public string Name { get; }
    public string Url { get; }
    public Bitmap Bitmap { get; private set; }

    /// <summary>Reads the whole file, so that it stays unlocked while the image is open.</summary>
    public GdiImageFile(string url) {
      using (var stream = new MemoryStream(File.ReadAllBytes(url)))
      using (var image = Image.FromStream(stream))
        Bitmap = new Bitmap(image);
      Url = url;
      Name = Path.GetFileName(url);
    }

    public void Dispose() {
      if (Bitmap != null) Bitmap.Dispose();
      Bitmap = null;
    }

    private static ImageFormatInfo Format(string name, params string[] extensions) {
      return new ImageFormatInfo(name, extensions, url => new GdiImageFile(url));
    }
  }

  /// <summary>Keys that, while held over an image box, stop its panning and zooming and show a cursor.</summary>
  public sealed class MouseModifierKey {
    public Keys Keys { get; }
    public Cursor Cursor { get; }
    public MouseModifierKey(Keys keys, Cursor cursor) { Keys = keys; Cursor = cursor; }
  }
}

namespace ValvaRio.Imaging.Automation {
  /// <summary>An analysis that finds object layers in a bitmap.</summary>
  public interface IImageAnalysisProcess {
    ObjectLayer[] Execute(Bitmap image, KeyValuePair[] arguments);
  }
}
