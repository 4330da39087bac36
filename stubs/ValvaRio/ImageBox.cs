// Stand-in for the maker's ValvaRio library, written for this program: a control that shows a
// bitmap at a zoom and offset, with panning, zooming and mouse events in image terms.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ValvaRio.Collections;
using ValvaRio.Imaging;

namespace ValvaRio.VisualComponents {
  /// <summary>Mouse data that handlers can mark as taken by a hit test, or as no zoom or pan.</summary>
  public class ImageBoxMouseEventArgs : MouseEventArgs {
    public ImageBoxMouseEventArgs(MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { }
    public bool SuppressHitTest { get; set; }
    public bool SuppressZoom { get; set; }
    public bool SuppressPan { get; set; }
  }

  public delegate void ImageBoxMouseEventHandler(object sender, ImageBoxMouseEventArgs e);

  /// <summary>Zoom and offset of an image box: a client point p shows image point (p - Offset) / Zoom.</summary>
  public sealed class ImageNavigation {
    public const float Step = 1.25f;
    public Size ImageSize { get; internal set; }
    public float Zoom { get; private set; } = 1;
    public PointF Offset { get; private set; }
    public event EventHandler Changed;

    internal ImageNavigation(Control view) { this.view = view; }

    public void ZoomIn() { ZoomAt(Step, Center); }
    public void ZoomOut() { ZoomAt(1 / Step, Center); }

    /// <summary>Shows the whole image centred, as large as the client area allows.</summary>
    public void FitToWindow() {
      Size client = view.ClientSize;
      if (ImageSize.Width == 0 || ImageSize.Height == 0 || client.Width == 0 || client.Height == 0) return;
      float zoom = Math.Min((float)client.Width / ImageSize.Width, (float)client.Height / ImageSize.Height);
      Set(zoom, new PointF((client.Width - ImageSize.Width * zoom) / 2, (client.Height - ImageSize.Height * zoom) / 2));
    }

    /// <summary>Zooms by <paramref name="factor"/> and keeps the image point under <paramref name="client"/> in place.</summary>
    public void ZoomAt(float factor, Point client) {
      float zoom = Math.Max(MinimumZoom, Math.Min(MaximumZoom, Zoom * factor));
      float ratio = zoom / Zoom;
      Set(zoom, new PointF(client.X - (client.X - Offset.X) * ratio, client.Y - (client.Y - Offset.Y) * ratio));
    }

    public void Pan(int dx, int dy) { Set(Zoom, new PointF(Offset.X + dx, Offset.Y + dy)); }

    private void Set(float zoom, PointF offset) {
      Zoom = zoom;
      Offset = offset;
      Changed?.Invoke(this, EventArgs.Empty);
    }

    private Point Center { get { return new Point(view.ClientSize.Width / 2, view.ClientSize.Height / 2); } }
    private const float MinimumZoom = 1 / 64f, MaximumZoom = 64;
    private readonly Control view;
  }

  /// <summary>
  /// Shows Image at the zoom of Navigation. A left drag pans and the wheel zooms unless a handler
  /// suppressed it or a registered modifier key is held.
  /// </summary>
  public class ImageBox : ControlEx {
    public ImageBox() {
      Navigation = new ImageNavigation(this);
      Navigation.Changed += delegate { Invalidate(); };
      SetStyle(ControlStyles.Selectable, true);
      BackColor = SystemColors.AppWorkspace;
    }

    public ImageNavigation Navigation { get; }
    /// <summary>Keys that stop panning and zooming while held, showing their cursor.</summary>
    public Collection<MouseModifierKey> MouseModifierKeys { get; } = new Collection<MouseModifierKey>();
    public event EventHandler ImageChanged;

    /// <summary>The shown image; one of the former size keeps the view, one of another size is fitted.</summary>
    public virtual Bitmap Image {
      get { return image; }
      set {
        image = value;
        Size size = value == null ? Size.Empty : value.Size;
        if (size != Navigation.ImageSize) {
          Navigation.ImageSize = size;
          Navigation.FitToWindow();
        }
        OnImageChanged(EventArgs.Empty);
        Invalidate();
      }
    }

    public Point PointToImage(Point client) {
      return new Point((int)Math.Floor((client.X - Navigation.Offset.X) / Navigation.Zoom),
        (int)Math.Floor((client.Y - Navigation.Offset.Y) / Navigation.Zoom));
    }

    public Rectangle RectangleToImage(Rectangle client) {
      Point a = PointToImage(client.Location), b = PointToImage(new Point(client.Right, client.Bottom));
      return Rectangle.FromLTRB(a.X, a.Y, b.X, b.Y);
    }

    public new virtual void Dispose() { base.Dispose(); }

    protected virtual void OnImageChanged(EventArgs e) { ImageChanged?.Invoke(this, e); }

    protected virtual void OnMouseClick(ImageBoxMouseEventArgs e) { base.OnMouseClick(e); }
    protected virtual void OnMouseDoubleClick(ImageBoxMouseEventArgs e) { base.OnMouseDoubleClick(e); }
    protected virtual void OnMouseDown(ImageBoxMouseEventArgs e) { base.OnMouseDown(e); }
    protected virtual void OnMouseMove(ImageBoxMouseEventArgs e) { base.OnMouseMove(e); }
    protected virtual void OnMouseUp(ImageBoxMouseEventArgs e) { base.OnMouseUp(e); }
    protected virtual void OnMouseWheel(ImageBoxMouseEventArgs e) { base.OnMouseWheel(e); }

    protected override void OnMouseClick(MouseEventArgs e) { OnMouseClick(new ImageBoxMouseEventArgs(e)); }
    protected override void OnMouseDoubleClick(MouseEventArgs e) { OnMouseDoubleClick(new ImageBoxMouseEventArgs(e)); }
    protected override void OnMouseUp(MouseEventArgs e) { dragging = false; OnMouseUp(new ImageBoxMouseEventArgs(e)); UpdateCursor(); }

    protected override void OnMouseDown(MouseEventArgs e) {
      Focus();
      var args = new ImageBoxMouseEventArgs(e);
      OnMouseDown(args);
      dragging = e.Button == MouseButtons.Left && !args.SuppressPan && HeldModifierKey == null && image != null;
      dragStart = e.Location;
      if (dragging) Cursor.Current = Cursors.SizeAll;
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      var args = new ImageBoxMouseEventArgs(e);
      OnMouseMove(args);
      if (dragging && !args.SuppressPan && e.Button == MouseButtons.Left) {
        Navigation.Pan(e.X - dragStart.X, e.Y - dragStart.Y);
        dragStart = e.Location;
      }
    }

    protected override void OnMouseWheel(MouseEventArgs e) {
      var args = new ImageBoxMouseEventArgs(e);
      OnMouseWheel(args);
      if (!args.SuppressZoom && HeldModifierKey == null && image != null && e.Delta != 0)
        Navigation.ZoomAt(e.Delta > 0 ? ImageNavigation.Step : 1 / ImageNavigation.Step, e.Location);
    }

    /// <summary>Takes the focus, so that the wheel and the keys reach the image under the mouse.</summary>
    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); Focus(); }

    protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); UpdateCursor(); }
    protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); UpdateCursor(); }

    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      if (!resized && ClientSize.Width > 0) { resized = true; Navigation.FitToWindow(); }
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (image == null) return;
      e.Graphics.InterpolationMode = Navigation.Zoom >= 1 ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
      e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
      e.Graphics.DrawImage(image, new RectangleF(Navigation.Offset.X, Navigation.Offset.Y,
        image.Width * Navigation.Zoom, image.Height * Navigation.Zoom));
    }

    /// <summary>The registered key whose keys are all held now, or null.</summary>
    private MouseModifierKey HeldModifierKey {
      get { return MouseModifierKeys.FirstOrDefault(k => k.Keys != Keys.None && (ModifierKeys & k.Keys) == k.Keys); }
    }

    private void UpdateCursor() {
      MouseModifierKey key = HeldModifierKey;
      if (key != null) { Cursor.Current = key.Cursor; Cursor = key.Cursor; }
      else if (cursorFromKey != null && Cursor == cursorFromKey) Cursor = Cursors.Default;
      cursorFromKey = key == null ? null : key.Cursor;
    }

    private Bitmap image;
    private bool dragging, resized;
    private Point dragStart;
    private Cursor cursorFromKey;
  }
}
