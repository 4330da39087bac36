/*
 * Shared fixtures for the tests. RecordingPlugin turns the Plugin base's protected members into
 * public ones and writes each callback into Log, so tests can check which callbacks came and in
 * what order. DisabledPlugin logs into a static list, and FixedProcess returns a fixed layer and
 * keeps the arguments it was given. Host builds controls, pictures and layers, and drives forms
 * shown during a call. The assembly attribute runs tests one at a time, because they share static
 * state such as RecordingPlugin.Last, Accessory.Language and Application.Idle handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.Plugging;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.Collections;
using ValvaRio.Imaging;
using ValvaRio.Imaging.Automation;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvaRio.CognitionMaster.Tests {
  /// <summary>A plug-in that records what it receives and lets the tests send its commands.</summary>
  public class RecordingPlugin : Plugin {
    /// <summary>
    /// The constructor sets this, so it always points at the most recently created instance.
    /// </summary>
    public static RecordingPlugin Last;
    public readonly List<string> Log = new List<string>();
    /// <summary>
    /// These are read in OnProgramClosing and OnImageFileClosing; true cancels the close.
    /// </summary>
    public bool VetoClosing, VetoImageClosing;
    public RecordingPlugin() { Last = this; }

    public KeyValueCollection Settings { get { return this.Configuration; } }
    public ObjectLayer Selected { get { return this.SelectedLayer; } }
    public ImageObject Hovered { get { return this.MouseOverObject; } }
    public ImageObjectCollection Selection { get { return this.SelectedObjects; } }
    public IImageFile File { get { return this.ImageFile; } }
    public Panel Tab { get { return this.TabContainer; } }
    public MenuEntry FileEntry() { return this.CreateFileMenuEntry(); }
    public MenuEntry ContextEntry() { return this.CreateContextMenuEntry(); }
    public void ContextMenu(ContextMenuStrip menu) { this.SetContextMenu(menu); }
    public void CreateTab(string name) { this.CreateTabContainer(name); }
    public void Release() { this.ReleaseTabContainer(); }
    public bool Open(string url) { return this.TryOpenImageFile(url); }
    public bool Close() { return this.CloseImageFile(); }
    public void Format(ImageFormatInfo format) { this.AddImageFormat(format); }
    public void Layers(ObjectLayer[] layers) { this.SetLayers(layers); }
    public ObjectLayer[] Layers() { return this.GetLayers(); }
    public void Select(ImageObject[] objects) { this.SetSelectedObjects(objects); }
    public void Run(IImageAnalysisProcess process) { this.TryExecute(process); }
    public void Run(IImageAnalysisProcess process, KeyValuePair[] arguments) { this.TryExecute(process, arguments); }

    /// <summary>
    /// Logs whether the configuration was already set when OnLoad runs, as "Load:True" or
    /// "Load:False".
    /// </summary>
    protected override void OnLoad(EventArgs e) { this.Log.Add("Load:" + (this.Configuration != null)); }
    protected override void OnReady(EventArgs e) { this.Log.Add("Ready"); }
    protected override void OnRelease(EventArgs e) { this.Log.Add("Release"); }
    protected override void OnItemClicked(ItemClickedEventArgs e) { this.Log.Add("Item:" + e.Item); }
    protected override void OnImageFileOpened(EventArgs e) { this.Log.Add("Opened:" + this.ImageFile.Name); }
    protected override void OnImageFileClosed(EventArgs e) { this.Log.Add("Closed"); }
    protected override void OnImageFileClosing(CancelEventArgs e) { e.Cancel = this.VetoImageClosing; }
    protected override void OnProgramClosing(CancelEventArgs e) { e.Cancel = this.VetoClosing; }
    protected override void OnSelectedObjectsChanged(EventArgs e) { this.Log.Add("Selection:" + this.SelectedObjects.Count); }
    /// <summary>
    /// Logs the id of the object under the mouse, for example "Enter:1".
    /// </summary>
    protected override void OnMouseEnterObject(ImageObjectEventArgs e) { this.Log.Add("Enter:" + e.Object.Id); }
  }

  /// <summary>Enabled by default only when a configuration says so.</summary>
  [PluginDefaultEnabled(false)]
  public class DisabledPlugin : Plugin {
    /// <summary>
    /// Static and never cleared here, so entries from every instance and every test add up.
    /// </summary>
    public static readonly List<string> Log = new List<string>();
    protected override void OnLoad(EventArgs e) { Log.Add("Load"); }
    protected override void OnReady(EventArgs e) { Log.Add("Ready"); }
  }

  /// <summary>A process that gives one layer with the objects of a fixed map.</summary>
  public sealed class FixedProcess : IImageAnalysisProcess {
    public KeyValuePair[] Arguments;
    public ObjectLayer[] Execute(Bitmap image, KeyValuePair[] arguments) {
      // Kept so a test can inspect the arguments the program passed.
      this.Arguments = arguments;
      // Each call builds a new layer named "found".
      return new[] { Host.Layer("found") };
    }
  }

  internal static class Host {
    /// <summary>A control as the program makes it, with the test plug-ins loaded.</summary>
    internal static ProgramControl Start(ProgramConfiguration configuration = null) {
      // Null gives a configuration with default values.
      var control = new ProgramControl(configuration ?? new ProgramConfiguration());
      // Plug-ins are loaded from this test assembly, which holds RecordingPlugin and
      // DisabledPlugin.
      control.LoadPlugins(new[] { typeof(Host).Assembly.Location });
      return control;
    }

    /// <summary>A 40 x 30 picture, white with a black square, saved under a new temporary name.</summary>
    internal static string Picture(string extension = ".png") {
      // A GUID name keeps each picture distinct; the files are not deleted afterwards.
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
      using (var bitmap = new Bitmap(40, 30)) {
        using (Graphics g = Graphics.FromImage(bitmap)) {
          g.Clear(Color.White);
          // The black 8 × 6 block covers x 10..17 and y 10..15, the same pixels as object 1 in
          // Layer.
          g.FillRectangle(Brushes.Black, 10, 10, 8, 6);
        }
        bitmap.Save(path);
      }
      return path;
    }

    /// <summary>A 40 x 30 layer with object 1 at (10..17, 10..15) in red and object 2 at (25..29, 20..24).</summary>
    internal static ObjectLayer Layer(string name) {
      var map = new ObjectMap(40, 30);
      // Object 1 covers 8 × 6 = 48 pixels.
      for (int x = 10; x < 18; x++) for (int y = 10; y < 16; y++) map[x, y] = 1;
      // Object 2 covers 5 × 5 = 25 pixels.
      for (int x = 25; x < 30; x++) for (int y = 20; y < 25; y++) map[x, y] = 2;
      // Only object 1 is given a color; object 2 keeps whatever ImageObject sets by default.
      var red = new ImageObject(1) { Color = Color.Red };
      return new ObjectLayer(name, map, new[] { red, new ImageObject(2) });
    }

    internal static ToolStripItem MenuItem(ProgramControl control, string name) {
      // FindItems also searches drop-down menus, and Single throws unless exactly one item has
      // that name.
      return control.mainMenu.InnerControl.FindItems(name).Single();
    }

    /// <summary>Runs <paramref name="act"/> on the first form of type T that shows while <paramref name="show"/> runs.</summary>
    internal static T WhileShown<T>(Action show, Action<T> act) where T : Form {
      T seen = null;
      // A modal dialog runs its own message loop, which raises Application.Idle, so this handler
      // runs while show() is still blocked inside ShowDialog.
      EventHandler idle = (sender, e) => {
        T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        // The seen check makes act run only once. With T = Form, any visible open form matches.
        if (form == null || seen != null) return;
        seen = form;
        act(form);
      };
      Application.Idle += idle;
      // The handler is removed even when show throws, so it cannot fire in later tests.
      try { show(); } finally { Application.Idle -= idle; }
      // Fails the test if no form of type T became visible during show.
      Assert.NotNull(seen);
      return seen;
    }

    /// <summary>Types a path into the file name box of Mono's file dialog and accepts it.</summary>
    internal static void ChooseFile(Form dialog, string path) {
      // The first editable combo box is taken as the file name box.
      dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
      ((Button)dialog.AcceptButton).PerformClick();
    }

    /// <summary>Calls a protected Control method of the image box, as a window message would.</summary>
    internal static void Send(Control control, string method, EventArgs e) {
      // The method is found by the exact runtime type of e; for example, KeyEventArgs selects
      // OnKeyDown(KeyEventArgs). It works on any control passed in, not only the image box.
      typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
        .Invoke(control, new object[] { e });
    }
  }
}
