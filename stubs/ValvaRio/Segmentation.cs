// Stand-in for the maker's ValvaRio library, written for this program: object layers, image objects,
// their features and classes, and the renderer that draws them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ValvaRio.Collections;
using ValvaRio.Imaging.Classification;

namespace ValvaRio.Imaging.Classification {
  public sealed class Feature {
    public string Name { get; }
    public double Value { get; }
    public Feature(string name, double value) { Name = name; Value = value; }
    public override string ToString() { return Name + ": " + Value.ToString("0.###", CultureInfo.CurrentCulture); }
  }

  /// <summary>The class that a classification gave an object.</summary>
  public sealed class ObjectClass {
    public string Name { get; }
    public ObjectClass(string name) { Name = name; }
  }
}

namespace ValvaRio.Imaging.Segmentation {
  /// <summary>Object ids by pixel; 0 is background, and so is every point outside the map.</summary>
  public sealed class ObjectMap {
    public int Width { get; }
    public int Height { get; }
    public ObjectMap(int width, int height) { Width = width; Height = height; ids = new uint[width, height]; }
    public uint this[int x, int y] {
      get { return x < 0 || y < 0 || x >= Width || y >= Height ? 0 : ids[x, y]; }
      set { ids[x, y] = value; }
    }
    private readonly uint[,] ids;
  }

  public sealed class ImageObject {
    public uint Id { get; }
    public ObjectClass Class { get; set; }
    /// <summary>The colour the object is drawn in; Color.Empty draws it in the renderer's default colour.</summary>
    public Color Color { get; set; }
    public Collection<Feature> Features { get; } = new Collection<Feature>();
    public ObjectLayer Layer { get; internal set; }
    /// <summary>The smallest rectangle holding the object's pixels in its layer's map.</summary>
    public Rectangle Bounds { get; internal set; }

    public ImageObject(uint id) { Id = id; }

    public void EnsureAssignedToLayer(ObjectLayer layer) {
      if (Layer != layer) throw new InvalidOperationException("Object " + Id + " does not belong to layer " + layer + ".");
    }
  }

  public sealed class ObjectNotFoundException : Exception {
    public ObjectNotFoundException(uint id) : base("No object has the id " + id + ".") { }
  }

  public sealed class ImageObjectCollection {
    public ImageObjectCollection(ImageObject[] objects) {
      Accessory.EnsureNotNull("objects", objects);
      this.objects = (ImageObject[])objects.Clone();
      foreach (ImageObject o in objects) byId[o.Id] = o;
    }
    public int Count { get { return objects.Length; } }
    public ImageObject this[int index] { get { return objects[index]; } }
    public ImageObject[] ToArray() { return (ImageObject[])objects.Clone(); }
    public bool Contains(ImageObject imageObject) { return Array.IndexOf(objects, imageObject) >= 0; }
    public ImageObject GetObjectById(uint id) {
      ImageObject o;
      if (!byId.TryGetValue(id, out o)) throw new ObjectNotFoundException(id);
      return o;
    }
    private readonly ImageObject[] objects;
    private readonly Dictionary<uint, ImageObject> byId = new Dictionary<uint, ImageObject>();
  }

  /// <summary>Objects found in an image, with the map of their pixels.</summary>
  public sealed class ObjectLayer {
    public string Name { get; }
    public ObjectMap Map { get; }
    public ImageObjectCollection Objects { get; }

    /// <summary>Assigns the objects to this layer and measures their bounds in the map.</summary>
    public ObjectLayer(string name, ObjectMap map, ImageObject[] objects) {
      Accessory.EnsureNotNull("map", map);
      Name = name;
      Map = map;
      Objects = new ImageObjectCollection(objects);
      var bounds = new Dictionary<uint, Rectangle>();
      for (int y = 0; y < map.Height; y++)
        for (int x = 0; x < map.Width; x++) {
          uint id = map[x, y];
          if (id == 0) continue;
          Rectangle r;
          bounds[id] = bounds.TryGetValue(id, out r) ? Rectangle.Union(r, new Rectangle(x, y, 1, 1)) : new Rectangle(x, y, 1, 1);
        }
      foreach (ImageObject o in objects) {
        if (o.Layer != null) throw new InvalidOperationException("Object " + o.Id + " belongs to another layer.");
        o.Layer = this;
        Rectangle r;
        o.Bounds = bounds.TryGetValue(o.Id, out r) ? r : Rectangle.Empty;
      }
    }

    public override string ToString() { return Name; }
  }

  public sealed class ImageObjectEventArgs : EventArgs {
    public ImageObject Object { get; }
    public ImageObjectEventArgs(ImageObject imageObject) { Object = imageObject; }
  }

  public delegate void ImageObjectEventHandler(object sender, ImageObjectEventArgs e);

  /// <summary>Draws objects from their layer's map, filled or as contours.</summary>
  public sealed class ObjectRenderer {
    public Color DefaultColor { get; set; } = Color.Black;
    /// <summary>How many pixels inside an object's edge its contour covers.</summary>
    public int ContourWidth { get; set; } = 1;
    public bool RenderFilled { get; set; }

    /// <summary>Draws every object of the layer in its own colour, or DefaultColor.</summary>
    public void RenderLayer(ObjectLayer layer, Graphics graphics) {
      Render(layer.Map, layer.Objects.ToArray(), Color.Empty, graphics);
    }

    public void RenderObject(ImageObject imageObject, Graphics graphics, Color color) {
      Render(imageObject.Layer.Map, new[] { imageObject }, color, graphics);
    }

    private void Render(ObjectMap map, ImageObject[] objects, Color color, Graphics graphics) {
      var colors = new Dictionary<uint, int>();
      Rectangle area = Rectangle.Empty;
      foreach (ImageObject o in objects) {
        if (o.Bounds.IsEmpty) continue;
        colors[o.Id] = (color.IsEmpty ? (o.Color.IsEmpty ? DefaultColor : o.Color) : color).ToArgb();
        area = area.IsEmpty ? o.Bounds : Rectangle.Union(area, o.Bounds);
      }
      if (area.IsEmpty) return;
      int[] pixels = new int[area.Width * area.Height];
      for (int y = area.Top; y < area.Bottom; y++)
        for (int x = area.Left; x < area.Right; x++) {
          uint id = map[x, y];
          int argb;
          if (id != 0 && colors.TryGetValue(id, out argb) && (RenderFilled || IsContour(map, x, y, id)))
            pixels[(y - area.Top) * area.Width + x - area.Left] = argb;
        }
      using (var bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb)) {
        BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, area.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (int row = 0; row < area.Height; row++)
          Marshal.Copy(pixels, row * area.Width, data.Scan0 + row * data.Stride, area.Width);
        bitmap.UnlockBits(data);
        graphics.DrawImageUnscaled(bitmap, area.Location);
      }
    }

    /// <summary>True when a pixel of another id, or the map's edge, lies within ContourWidth of (x, y).</summary>
    private bool IsContour(ObjectMap map, int x, int y, uint id) {
      int w = Math.Max(1, ContourWidth);
      for (int dy = -w; dy <= w; dy++)
        for (int dx = -w; dx <= w; dx++)
          if (map[x + dx, y + dy] != id) return true;
      return false;
    }
  }
}
