// Stand-in for the maker's ValvaRio library, written for this program: screen helpers and the
// controls that the program builds its window from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValvaRio.VisualComponents {
  public static class VisualComponent {
    /// <summary>The factor that scales 96 dpi layouts to the screen's resolution.</summary>
    public static float OptimalScalingFactor {
      get {
        if (factor == 0) using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) factor = g.DpiX / 96f;
        return factor;
      }
    }

    /// <summary>Moves and shrinks a window's bounds so that they lie on a screen.</summary>
    public static Rectangle EnsureVisible(Rectangle bounds) {
      Rectangle area = Screen.GetWorkingArea(bounds);
      int width = Math.Min(bounds.Width, area.Width), height = Math.Min(bounds.Height, area.Height);
      int x = Math.Max(area.Left, Math.Min(bounds.X, area.Right - width));
      int y = Math.Max(area.Top, Math.Min(bounds.Y, area.Bottom - height));
      return new Rectangle(x, y, width, height);
    }

    /// <summary>A location for a popup of <paramref name="size"/> beside the cursor, inside the cursor's screen.</summary>
    public static Point GetOptimalPopupLocation(Size size) {
      Point cursor = Cursor.Position;
      Rectangle area = Screen.GetWorkingArea(cursor);
      int x = cursor.X + 16, y = cursor.Y + 16;
      if (x + size.Width > area.Right) x = cursor.X - size.Width - 4;
      if (y + size.Height > area.Bottom) y = cursor.Y - size.Height - 4;
      return new Point(Math.Max(area.Left, x), Math.Max(area.Top, y));
    }

    /// <summary>The items of that name, those in drop-down menus included.</summary>
    internal static ToolStripItem[] FindItems(ToolStripItemCollection items, string name) {
      var found = new List<ToolStripItem>();
      foreach (ToolStripItem item in items) {
        if (item.Name == name) found.Add(item);
        var dropDown = item as ToolStripDropDownItem;
        if (dropDown != null) found.AddRange(FindItems(dropDown.DropDownItems, name));
      }
      return found.ToArray();
    }

    private static float factor;
  }

  /// <summary>A double-buffered control.</summary>
  public class ControlEx : Control {
    public ControlEx() {
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
    }
    protected static float OptimalScalingFactor { get { return VisualComponent.OptimalScalingFactor; } }
    /// <summary>An image size for 96 dpi scaled to the screen.</summary>
    protected static Size GetImageScalingSize(Size size) {
      return new Size((int)(size.Width * OptimalScalingFactor), (int)(size.Height * OptimalScalingFactor));
    }
  }

  /// <summary>A control that holds <typeparamref name="T"/>; a tool strip inside keeps its own height.</summary>
  public class BoxedControl<T> : ControlEx where T : Control {
    public T InnerControl { get; }

    public BoxedControl(T innerControl) {
      Accessory.EnsureNotNull("innerControl", innerControl);
      InnerControl = innerControl;
      innerControl.Dock = innerControl is ToolStrip ? DockStyle.Top : DockStyle.Fill;
      Controls.Add(innerControl);
      if (innerControl is ToolStrip) innerControl.SizeChanged += delegate { if (Height != innerControl.Height) Height = innerControl.Height; };
    }

    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
      if (InnerControl is ToolStrip) height = InnerControl.Height;
      base.SetBoundsCore(x, y, width, height, specified);
    }
  }

  public class MenuStripEx : MenuStrip {
    public ToolStripItem[] FindItems(string name) { return VisualComponent.FindItems(Items, name); }
  }

  public class ContextMenuStripEx : ContextMenuStrip { }

  /// <summary>A tool strip that can ignore the form's automatic scaling.</summary>
  public class ToolStripEx : ToolStrip {
    public bool IgnoreScaleControl { get; set; }
    public ToolStripItem[] FindItems(string name) { return VisualComponent.FindItems(Items, name); }
    protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
      if (!IgnoreScaleControl) base.ScaleControl(factor, specified);
    }
  }

  /// <summary>A status strip that lays out every item in one row; none is hidden for want of room.</summary>
  public class StatusStripEx : StatusStrip {
    public bool IgnoreScaleControl { get; set; }
    public override Rectangle DisplayRectangle {
      get { Rectangle r = base.DisplayRectangle; return new Rectangle(r.X, r.Y, short.MaxValue, r.Height); }
    }
    protected override void ScaleControl(SizeF factor, BoundsSpecified specified) {
      if (!IgnoreScaleControl) base.ScaleControl(factor, specified);
    }
  }

  public class TabControlEx : TabControl {
    public new void SetStyle(ControlStyles flag, bool value) { base.SetStyle(flag, value); }
  }

  /// <summary>A horizontal etched line.</summary>
  public class HSeparator : Control {
    public HSeparator() { Height = 2; SetStyle(ControlStyles.Selectable, false); }
    protected override void OnPaint(PaintEventArgs e) {
      e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
      e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, 1, Width, 1);
    }
  }

  /// <summary>A borderless window that shows a caption, an image and a text beside the cursor.</summary>
  public class TextPopup : Form {
    public string Caption { get { return caption; } set { caption = value; Measure(); } }
    public override string Text { get { return base.Text; } set { base.Text = value; Measure(); } }
    public Image Image { get { return image; } set { image = value; Measure(); } }
    /// <summary>When true, the popup hides as soon as the mouse leaves it.</summary>
    public bool AutoClose { get; set; } = true;
    public bool IsMouseOver { get { return Visible && Bounds.Contains(Cursor.Position); } }
    protected override bool ShowWithoutActivation { get { return true; } }

    public TextPopup() {
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      TopMost = true;
      BackColor = SystemColors.Info;
      ForeColor = SystemColors.InfoText;
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }

    public void Show(Point location) {
      Location = location;
      if (!Visible) Show();
      Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e) {
      base.OnMouseLeave(e);
      if (AutoClose) Hide();
    }

    protected override void OnPaint(PaintEventArgs e) {
      e.Graphics.DrawRectangle(SystemPens.WindowFrame, 0, 0, Width - 1, Height - 1);
      if (image != null) e.Graphics.DrawImage(image, Pad, Pad, image.Width, image.Height);
      using (var bold = new Font(Font, FontStyle.Bold)) e.Graphics.DrawString(caption, bold, SystemBrushes.InfoText, TextLeft, Pad);
      e.Graphics.DrawString(Text, Font, SystemBrushes.InfoText, TextLeft, Pad + Font.Height + Pad);
    }

    private void Measure() {
      using (var bold = new Font(Font, FontStyle.Bold)) {
        Size c = TextRenderer.MeasureText(caption ?? "", bold), t = TextRenderer.MeasureText(Text ?? "", Font);
        int height = Math.Max(image == null ? 0 : image.Height, Font.Height + Pad + t.Height);
        ClientSize = new Size(TextLeft + Math.Max(c.Width, t.Width) + Pad, height + 2 * Pad);
      }
      Invalidate();
    }

    private int TextLeft { get { return Pad + (image == null ? 0 : image.Width + Pad); } }
    private const int Pad = 6;
    private string caption = "";
    private Image image;
  }

  /// <summary>A menu item that a plug-in fills.</summary>
  public sealed class MenuEntry {
    public MenuEntry(ToolStripMenuItem item) { Accessory.EnsureNotNull("item", item); this.item = item; }
    public string Text { get { return item.Text; } set { item.Text = value; } }
    public event EventHandler Click { add { item.Click += value; } remove { item.Click -= value; } }
    private readonly ToolStripMenuItem item;
  }

  public sealed class ItemClickedEventArgs : EventArgs {
    /// <summary>The name of the clicked item.</summary>
    public string Item { get; }
    public ItemClickedEventArgs(string item) { Item = item; }
  }

  public delegate void ItemClickedEventHandler(object sender, ItemClickedEventArgs e);
}
