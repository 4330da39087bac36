/*
 * Checks that a ProgramConfiguration survives being saved to a byte buffer and loaded back, that
 * unreadable input throws an Exception carrying the localized corrupt-file text, and that
 * ProgramControl hands back the configuration it was built with. Sample builds the configuration
 * and AssertSame compares two configurations field by field; DialogTests reuses both.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.Collections;
using ValvaRio.Documents;
using ValvaRio.Globalization;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class ConfigurationTests {
    /// <summary>A configuration with every field away from its default.</summary>
    internal static ProgramConfiguration Sample() {
      var c = new ProgramConfiguration();
      c.ClientSize = new Size(640, 480);
      // Default alpha here, while the highlight color below has alpha 128, so the round trip must
      // keep the alpha channel as well as the color.
      c.DefaultObjectColor = Color.FromArgb(10, 20, 30);
      c.HighlightObjectColor = Color.FromArgb(128, 200, 100, 50);
      c.Language = Language.German;
      c.RenderObjectContours = false;
      c.RenderObjectsFilled = true;
      c.ShowObjectInformation = false;
      c.SplitterDistance = 321;
      // A negative X, so the saved bounds must come back as given and not be moved onto a screen.
      c.WindowBounds = new Rectangle(-5, 7, 900, 700);
      c.WindowState = FormWindowState.Normal;
      c.ManagePluginsDialog.Size = new Size(700, 400);
      c.ManagePluginsDialog.NameColumnWidth = 11;
      c.ManagePluginsDialog.StatusColumnWidth = 12;
      c.ManagePluginsDialog.VersionColumnWidth = 13;
      c.ManagePluginsDialog.LocationColumnWidth = 14;
      var plugin = new PluginConfiguration("Some.Plugin");
      plugin.Enabled = false;
      plugin.ManagedConfiguration.Add(new KeyValuePair("Threshold", "90"));
      c.Plugins.Add(plugin);
      // Added out of alphabetical order, so the array comparison in AssertSame also checks that
      // the saved order is kept.
      c.RecentFiles.AddRange(new[] { new Link("b.png", "/tmp/b.png"), new Link("a.png", "/tmp/a.png") });
      return c;
    }

    internal static void AssertSame(ProgramConfiguration expected, ProgramConfiguration actual) {
      Assert.Equal(expected.ClientSize, actual.ClientSize);
      // Colors are compared through ToArgb, so only the ARGB value counts and not whatever else
      // Color.Equals compares.
      Assert.Equal(expected.DefaultObjectColor.ToArgb(), actual.DefaultObjectColor.ToArgb());
      Assert.Equal(expected.HighlightObjectColor.ToArgb(), actual.HighlightObjectColor.ToArgb());
      Assert.Equal(expected.Language, actual.Language);
      Assert.Equal(expected.RenderObjectContours, actual.RenderObjectContours);
      Assert.Equal(expected.RenderObjectsFilled, actual.RenderObjectsFilled);
      Assert.Equal(expected.ShowObjectInformation, actual.ShowObjectInformation);
      Assert.Equal(expected.SplitterDistance, actual.SplitterDistance);
      Assert.Equal(expected.WindowBounds, actual.WindowBounds);
      Assert.Equal(expected.WindowState, actual.WindowState);
      ManagePluginsDialogConfiguration d = expected.ManagePluginsDialog, e = actual.ManagePluginsDialog;
      // The five dialog values go into two arrays, so one assertion compares them in order; the
      // boxed Size and int values compare by value.
      Assert.Equal(new object[] { d.Size, d.NameColumnWidth, d.StatusColumnWidth, d.VersionColumnWidth, d.LocationColumnWidth },
        new object[] { e.Size, e.NameColumnWidth, e.StatusColumnWidth, e.VersionColumnWidth, e.LocationColumnWidth });
      Assert.Equal(expected.Plugins.Count, actual.Plugins.Count);
      for (int i = 0; i < expected.Plugins.Count; i++) {
        Assert.Equal(expected.Plugins[i].Name, actual.Plugins[i].Name);
        Assert.Equal(expected.Plugins[i].Enabled, actual.Plugins[i].Enabled);
        // Settings are compared as arrays, so their order matters as well as their content.
        Assert.Equal(expected.Plugins[i].ManagedConfiguration.ToArray(), actual.Plugins[i].ManagedConfiguration.ToArray());
      }
      Assert.Equal(expected.RecentFiles.ToArray(), actual.RecentFiles.ToArray());
    }

    [Fact]
    public void SavedConfigurationLoadsWithEveryField() {
      ProgramConfiguration c = Sample();
      // Saving and loading happen in memory, with no file involved.
      ProgramConfiguration loaded = ProgramConfiguration.FromBuffer(c.SaveToBuffer());
      AssertSame(c, loaded);
      // A buffer written by the current code must load with a version the loader recognizes.
      Assert.True(loaded.IsWellKnownVersion);
    }

    /// <summary>
    /// There are two inputs: text that is not XML at all, and a well-formed document that the
    /// loader still rejects.
    /// </summary>
    [Theory]
    [InlineData("not xml at all")]
    [InlineData("<CognitionMaster.Configuration Version=\"1.0\"><HighlightObjectColor>FFFFFF00</HighlightObjectColor></CognitionMaster.Configuration>")]
    public void CorruptFileThrowsTheLocalizedMessage(string text) {
      Exception e = Assert.Throws<Exception>(() => ProgramConfiguration.FromBuffer(Encoding.UTF8.GetBytes(text)));
      Assert.Equal(Internals.Strings["ProgramConfiguration.FileCorrupt"], e.Message);
      // This ensures the message is a looked-up text and not the raw resource key.
      Assert.NotEqual("ProgramConfiguration.FileCorrupt", e.Message);
    }

    [Fact]
    public void ProgramControlGivesItsConfigurationBack() {
      ProgramConfiguration c = Sample();
      var control = new ProgramControl(c);
      AssertSame(c, control.GetCurrentConfiguration());
      // The configuration must stay readable after the control is disposed.
      control.Dispose();
      AssertSame(c, control.GetCurrentConfiguration());
    }
  }
}
