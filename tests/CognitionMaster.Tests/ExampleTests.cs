/*
 * Runs the ObjectCounter example plug-in end to end. It draws three dark rectangles on a white
 * picture, opens it and clicks "Count objects". It then checks the single resulting layer, that
 * the image box shows that layer, that selecting its objects fills the plug-in tab's list, and
 * that the plug-in's threshold setting appears in the configuration.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObjectCounter;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class ExampleTests {
    [Fact]
    public void ObjectCounterCountsTheDarkShapes() {
      var control = new ProgramControl(new ProgramConfiguration());
      control.LoadPlugins(new[] { typeof(ObjectCounterPlugin).Assembly.Location });
      // A fixed file name in the temporary folder, overwritten on each run.
      string path = Path.Combine(Path.GetTempPath(), "shapes.png");
      using (var bitmap = new Bitmap(60, 40)) {
        using (Graphics g = Graphics.FromImage(bitmap)) {
          g.Clear(Color.White);
          g.FillRectangle(Brushes.Black, 2, 2, 5, 4);
          g.FillRectangle(Brushes.DarkBlue, 20, 10, 10, 10);
          g.FillRectangle(Brushes.Black, 40, 30, 3, 3);
        }
        bitmap.Save(path);
      }
      control.TryOpenImageFile(path);
      PluginTests.ClickExtras(control, "Count objects");
      var layer = control.toolBar.Layers.Single();
      // The areas follow from the rectangles, in drawing order: 5 × 4 = 20, 10 × 10 = 100 and 3 ×
      // 3 = 9.
      Assert.Equal(new[] { "Area: 20", "Area: 100", "Area: 9" }, layer.Objects.ToArray().Select(o => o.Features.Single().ToString()));
      Assert.Same(layer, control.imageBox.ObjectLayer);
      control.imageBox.SetSelectedObjects(layer.Objects.ToArray());
      // The only tab page holds one control whose ListBox gets one entry per selected object.
      Assert.Equal(3, control.tabs.TabPages.Cast<TabPage>().Single().Controls[0].Controls.OfType<ListBox>().Single().Items.Count);
      Assert.Contains(control.GetCurrentConfiguration().Plugins.Single().ManagedConfiguration.ToArray(), p => p.Key == "Threshold" && p.Value == "128");
    }
  }
}
