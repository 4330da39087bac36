/*
 * Counts the dark regions of the displayed picture and lists the features of the selected ones.
 * The plug-in adds an Extras menu entry that runs a CountObjectsProcess with the configured
 * threshold. The process copies the pixels, then flood-fills each 4-connected run of dark pixels
 * into an ObjectMap. It returns the regions as one object layer, each region with its Area
 * feature. When the selection changes, the "Objects" tab is refilled from the selected objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Plugging;
using ValvaRio.Collections;
using ValvaRio.Imaging.Automation;
using ValvaRio.Imaging.Classification;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents;

namespace ObjectCounter {
  /// <summary>
  /// Example plug-in: Extras > Count objects finds the dark regions of the displayed picture, and
  /// the tab "Objects" lists the features of the selected ones.
  /// </summary>
  public sealed class ObjectCounterPlugin : Plugin {
    public const string ThresholdKey = "Threshold";
    public const int DefaultThreshold = 128;

    /// <summary>
    /// The threshold is read at each click, so a changed configuration value takes effect on the
    /// next run without reloading the plug-in.
    /// </summary>
    protected override void OnLoad(EventArgs e) {
      MenuEntry entry = this.CreateExtrasMenuEntry();
      entry.Text = "Count objects";
      entry.Click += delegate { this.TryExecute(new CountObjectsProcess(this.Threshold)); };
      // The tab page is created during Load and the list box is docked into the panel the host
      // returns, so the list fills the whole tab.
      this.CreateTabContainer("Objects");
      this.list.Dock = DockStyle.Fill;
      this.TabContainer.Controls.Add(this.list);
    }

    /// <summary>
    /// The list is rebuilt from scratch on every selection change, one line per feature of each
    /// selected object; an empty selection leaves the list empty.
    /// </summary>
    protected override void OnSelectedObjectsChanged(EventArgs e) {
      this.list.Items.Clear();
      foreach (ImageObject o in this.SelectedObjects.ToArray())
        foreach (Feature f in o.Features) this.list.Items.Add("Object " + o.Id + ": " + f);
    }

    /// <summary>
    /// The threshold stored in the plug-in's configuration; the default is stored there when none is.
    /// </summary>
    private int Threshold {
      get {
        // The first entry whose key matches wins; the value is parsed with the invariant culture
        // so "128" reads the same under every locale.
        foreach (KeyValuePair p in this.Configuration)
          if (p.Key == ThresholdKey) return int.Parse(p.Value, CultureInfo.InvariantCulture);
        // Writing the default back stores the key in the configuration, so after the first read
        // the value can be edited there.
        this.Configuration.Add(new KeyValuePair(ThresholdKey, DefaultThreshold.ToString(CultureInfo.InvariantCulture)));
        return DefaultThreshold;
      }
    }

    private readonly ListBox list = new ListBox();
  }

  /// <summary>
  /// Labels the 4-connected regions of pixels darker than the threshold, each an object with its Area.
  /// </summary>
  public sealed class CountObjectsProcess : IImageAnalysisProcess {
    /// <summary>
    /// Pixels whose channel average is below this value count as dark; with 0 no pixel is dark and
    /// the layer holds no objects.
    /// </summary>
    public CountObjectsProcess(int threshold) { this.threshold = threshold; }

    public ObjectLayer[] Execute(Bitmap image, KeyValuePair[] arguments) {
      int width = image.Width, height = image.Height;
      int[] pixels = new int[width * height];
      // The pixels are read from a copy, so the displayed bitmap itself is never locked.
      using (Bitmap copy = new Bitmap(image)) {
        // Locking as Format32bppArgb makes every pixel exactly one int, whatever the source
        // format.
        BitmapData data = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        // Rows are copied one by one because Stride can exceed width * 4 bytes; each row lands at
        // y * width, so pixel (x, y) is pixels[y * width + x].
        for (int y = 0; y < height; y++) Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
        copy.UnlockBits(data);
      }
      ObjectMap map = new ObjectMap(width, height);
      List<ImageObject> objects = new List<ImageObject>();
      Stack<int> open = new Stack<int>();
      // The scan runs in row order; start % width is x and start / width is y, e.g. with width 10
      // index 23 is (3, 2).
      for (int start = 0; start < pixels.Length; start++) {
        // A zero map entry means unlabelled; ids start at 1, so labelled pixels and light pixels
        // are both skipped here.
        if (map[start % width, start / width] != 0 || !this.IsDark(pixels[start])) continue;
        ImageObject o = new ImageObject((uint)objects.Count + 1);
        // The colors repeat in turn: the fifth object gets Red again.
        o.Color = Colors[objects.Count % Colors.Length];
        int area = 0;
        // Pixels are marked when pushed, not when popped, so each pixel enters the stack once and
        // area counts each pixel once.
        map[start % width, start / width] = o.Id;
        open.Push(start);
        while (open.Count > 0) {
          int p = open.Pop(), x = p % width, y = p / width;
          // Every popped pixel is one pixel of the region, so the pop count is the area.
          area++;
          foreach (Point n in new[] { new Point(x - 1, y), new Point(x + 1, y), new Point(x, y - 1), new Point(x, y + 1) })
            if (n.X >= 0 && n.Y >= 0 && n.X < width && n.Y < height && map[n.X, n.Y] == 0 && this.IsDark(pixels[n.Y * width + n.X])) {
              map[n.X, n.Y] = o.Id;
              open.Push(n.Y * width + n.X);
            }
        }
        o.Features.Add(new Feature("Area", area));
        objects.Add(o);
      }
      // The layer name holds the count and threshold, e.g. "3 objects (threshold 128)".
      return new[] { new ObjectLayer(objects.Count + " objects (threshold " + this.threshold + ")", map, objects.ToArray()) };
    }

    private bool IsDark(int argb) {
      Color c = Color.FromArgb(argb);
      // Alpha is ignored and the integer average is truncated: R 100, G 150, B 170 gives 420 / 3 =
      // 140, not dark at threshold 128.
      return (c.R + c.G + c.B) / 3 < this.threshold;
    }

    private static readonly Color[] Colors = { Color.Red, Color.Lime, Color.DodgerBlue, Color.Orange };
    private readonly int threshold;
  }
}
