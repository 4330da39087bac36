/*
 * Tests how object layers, selection, rendering flags and analysis runs move between a
 * ProgramControl and the RecordingPlugin that Host supplies. Each test starts the host, usually
 * opens the Host picture, then drives the control through its tool bar, menus or raw input events
 * sent to the image box. It checks the result in three places: the plugin's recorded state and
 * log, pixel colours in the image box buffer, and the saved configuration. Open fixes the view so
 * that the pixel coordinates used in the tests map straight onto image pixels.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.Collections;
using ValvaRio.Imaging.Automation;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents.Dialogs;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class ObjectTests {
    /// <summary>The test control with its picture open and zoomed to one screen pixel an image pixel.</summary>
    private static ProgramControl Open(out RecordingPlugin plugin) {
      // The plugin must be read right after Start, because RecordingPlugin.Last refers to the most
      // recently started instance.
      ProgramControl control = Host.Start();
      plugin = RecordingPlugin.Last;
      control.TryOpenImageFile(Host.Picture());
      while (control.imageBox.Navigation.Zoom > 1) control.imageBox.Navigation.ZoomOut();
      control.imageBox.Navigation.ZoomAt(1 / control.imageBox.Navigation.Zoom, Point.Empty);
      // Panning comes after zooming so that it removes the offset left by the zoom steps and puts
      // the image origin at the control origin.
      control.imageBox.Navigation.Pan(-(int)Math.Round(control.imageBox.Navigation.Offset.X), -(int)Math.Round(control.imageBox.Navigation.Offset.Y));
      return control;
    }

    [Fact]
    public void LayersFromPluginsFillTheListAndClearEmptiesIt() {
      ProgramControl control = Open(out RecordingPlugin plugin);
      ObjectLayer a = Host.Layer("a"), b = Host.Layer("b");
      plugin.Layers(new[] { a, b });
      Assert.Equal(new[] { a, b }, plugin.Layers());
      Assert.Same(b, control.imageBox.ObjectLayer);
      Assert.Same(b, plugin.Selected);
      // The Clear button is found by its localized tooltip, so this lookup depends on the text for
      // the ProgramToolBar.Clear key.
      control.toolBar.InnerControl.Items.OfType<ToolStripButton>().Single(i => i.ToolTipText == Internals.Strings["ProgramToolBar.Clear"]).PerformClick();
      Assert.Empty(plugin.Layers());
      Assert.Null(control.imageBox.ObjectLayer);
      Assert.Null(plugin.Selected);
    }

    [Fact]
    public void RenderingItemsFlipTheirFlagEverywhere() {
      ProgramControl control = Open(out RecordingPlugin plugin);
      control.toolBar.Layers = new[] { Host.Layer("a") };
      // With contours only, the test expects (10,12) on an outline to be red and (13,12) inside
      // the object to stay black until filling is turned on.
      Assert.Equal(Color.Red.ToArgb(), control.imageBox.Buffer.GetPixel(10, 12).ToArgb());
      Assert.Equal(Color.Black.ToArgb(), control.imageBox.Buffer.GetPixel(13, 12).ToArgb());
      control.toolBar.InnerControl.FindItems("RenderObjectsFilled").Single().PerformClick();
      Assert.Equal(Color.Red.ToArgb(), control.imageBox.Buffer.GetPixel(13, 12).ToArgb());
      Assert.True(((ToolStripMenuItem)Host.MenuItem(control, "RenderObjectsFilled")).Checked);
      // Clicking the menu items switches both flags off. The tool bar button then reads unchecked,
      // which shows that the menu and the tool bar share one state.
      Host.MenuItem(control, "RenderObjectContours").PerformClick();
      Host.MenuItem(control, "RenderObjectsFilled").PerformClick();
      Assert.False(((ToolStripButton)control.toolBar.InnerControl.FindItems("RenderObjectContours").Single()).Checked);
      Assert.Equal(Color.Black.ToArgb(), control.imageBox.Buffer.GetPixel(10, 12).ToArgb());
      Host.MenuItem(control, "ShowObjectInformation").PerformClick();
      Assert.False(control.imageBox.ShowObjectInformation);
      var c = control.GetCurrentConfiguration();
      Assert.Equal(new[] { false, false, false }, new[] { c.RenderObjectContours, c.RenderObjectsFilled, c.ShowObjectInformation });
    }

    [Fact]
    public void ClicksSelectObjectsAndHoverEntersThem() {
      ProgramControl control = Open(out RecordingPlugin plugin);
      ObjectLayer layer = Host.Layer("a");
      control.toolBar.Layers = new[] { layer };
      // A mouse move over (12,12) lies inside the first object, so the plugin is told the pointer
      // entered it.
      Host.Send(control.imageBox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 12, 12, 0));
      Assert.Equal("Enter:1", plugin.Log.Last());
      Assert.Same(layer.Objects[0], plugin.Hovered);
      Host.Send(control.imageBox, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 26, 21, 0));
      Assert.Same(layer.Objects[1], plugin.Selection.ToArray().Single());
      Assert.Equal(Color.Yellow.ToArgb(), control.imageBox.Buffer.GetPixel(25, 22).ToArgb());
      // A right click also replaces the selection instead of adding to it.
      Host.Send(control.imageBox, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 12, 12, 0));
      Assert.Same(layer.Objects[0], plugin.Selection.ToArray().Single());
      Host.Send(control.imageBox, "OnKeyDown", new KeyEventArgs(Keys.A | Keys.Control));
      Assert.Equal(2, plugin.Selection.Count);
      // A click on (2,2), where no object lies, empties the selection.
      Host.Send(control.imageBox, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
      Assert.Equal(0, plugin.Selection.Count);
      plugin.Select(new[] { layer.Objects[1] });
      Assert.Equal("Selection:1", plugin.Log.Last());
      // Only objects from the shown layer may be selected, so an object from a different layer
      // throws.
      Assert.Throws<InvalidOperationException>(() => plugin.Select(new[] { Host.Layer("other").Objects[0] }));
    }

    [Fact]
    public void ExecutedLayersJoinTheListNewestSelected() {
      ProgramControl control = Host.Start();
      RecordingPlugin plugin = RecordingPlugin.Last;
      var process = new FixedProcess();
      plugin.Run(process);
      // Run is called before any image is open, and the process is expected to receive no
      // arguments.
      Assert.Null(process.Arguments);
      control.TryOpenImageFile(Host.Picture());
      plugin.Layers(new[] { Host.Layer("old") });
      var arguments = new[] { new KeyValuePair("k", "v") };
      plugin.Run(process, arguments);
      // The same array instance reaches the process. The resulting "found" layer is appended after
      // the existing one and becomes the shown layer.
      Assert.Same(arguments, process.Arguments);
      Assert.Equal(new[] { "old", "found" }, plugin.Layers().Select(l => l.Name));
      Assert.Equal("found", control.imageBox.ObjectLayer.Name);
    }

    /// <summary>
    /// Throws on every call so the next test can check that the host catches the error, shows it
    /// and adds no layer.
    /// </summary>
    private sealed class FailingProcess : IImageAnalysisProcess {
      public ObjectLayer[] Execute(Bitmap image, KeyValuePair[] arguments) { throw new InvalidOperationException("analysis failed"); }
    }

    [Fact]
    public void AFailingProcessIsShownNotThrown() {
      ProgramControl control = Host.Start();
      control.TryOpenImageFile(Host.Picture());
      Host.WhileShown<UnhandledExceptionDialog>(() => RecordingPlugin.Last.Run(new FailingProcess()), dialog => {
        Assert.Contains(dialog.Controls.OfType<Label>(), l => l.Text == "analysis failed");
        dialog.Close();
      });
      Assert.Empty(control.toolBar.Layers);
    }
  }
}
