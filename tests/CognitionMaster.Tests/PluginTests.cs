/*
 * Tests the plug-in lifecycle and the services the host offers to plug-ins. Covered are loading
 * from files, the enabled state decided by configuration, and settings kept across a
 * save-and-restart round trip. Also checked are menu entries, tabs, context menus, image formats,
 * opening and closing, event delivery, the closing veto and the plug-in management dialog.
 * DisabledPlugin keeps a static log that every host start can write to, so tests clear it before
 * starting.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.Configuration;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.CognitionMaster.VisualComponents.Dialogs;
using ValvaRio.Collections;
using ValvaRio.Imaging;
using Xunit;

namespace ValvaRio.CognitionMaster.Tests {
  public class PluginTests {
    [Fact]
    public void EnabledPluginsAreActivatedLoadedThenReady() {
      DisabledPlugin.Log.Clear();
      ProgramControl control = Host.Start();
      // An enabled plugin logs Load with the value True and then Ready, while the disabled plugin
      // logs nothing.
      Assert.Equal(new[] { "Load:True", "Ready" }, RecordingPlugin.Last.Log);
      Assert.Empty(DisabledPlugin.Log);
      var plugins = control.GetCurrentConfiguration().Plugins;
      Assert.True(plugins.Single(p => p.Name == typeof(RecordingPlugin).FullName).Enabled);
      Assert.False(plugins.Single(p => p.Name == typeof(DisabledPlugin).FullName).Enabled);
    }

    [Fact]
    public void FilesThatHoldNoPluginAreSkipped() {
      var control = new ProgramControl(new ProgramConfiguration());
      // A picture file, an assembly with no plugin type and a missing path are all passed in, and
      // none of them may add a plugin or throw.
      control.LoadPlugins(new[] { Host.Picture(), typeof(Accessory).Assembly.Location, "/no/such.dll" });
      Assert.Empty(control.GetCurrentConfiguration().Plugins);
    }

    [Fact]
    public void ConfigurationDecidesOverTheDefaultAndKeepsWhatThePluginStores() {
      var configuration = new ProgramConfiguration();
      // An entry for DisabledPlugin in the configuration is enough to make it load, which
      // overrides its default.
      configuration.Plugins.Add(new PluginConfiguration(typeof(DisabledPlugin).FullName));
      // An entry whose plugin is never loaded must survive saving.
      configuration.Plugins.Add(new PluginConfiguration("Not.Loaded.This.Time"));
      DisabledPlugin.Log.Clear();
      ProgramControl control = Host.Start(configuration);
      Assert.Equal(new[] { "Load", "Ready" }, DisabledPlugin.Log);
      RecordingPlugin.Last.Settings.Add(new KeyValuePair("Key", "Value"));
      // Disposing the control releases the plugins; Release is expected as the last log entry.
      control.Dispose();
      Assert.Equal("Release", RecordingPlugin.Last.Log.Last());
      // The configuration is saved to a buffer and read back, and the restarted plugin is expected
      // to get its stored settings.
      ProgramConfiguration saved = ProgramConfiguration.FromBuffer(control.GetCurrentConfiguration().SaveToBuffer());
      Assert.Contains(saved.Plugins, p => p.Name == "Not.Loaded.This.Time");
      Host.Start(saved);
      Assert.Equal(new[] { new KeyValuePair("Key", "Value") }, RecordingPlugin.Last.Settings.ToArray());
    }

    [Fact]
    public void CommandsAreAnswered() {
      ProgramControl control = Host.Start();
      RecordingPlugin plugin = RecordingPlugin.Last;
      // The File menu is found as the owner of the Open item, and the plugin's entry is expected
      // at index 1.
      ToolStripItemCollection file = ((ToolStripMenuItem)Host.MenuItem(control, "Open").OwnerItem).DropDownItems;
      plugin.FileEntry().Text = "From plug-in";
      Assert.Equal("From plug-in", file[1].Text);

      plugin.CreateTab("Plug-in tab");
      Assert.Equal("Plug-in tab", control.tabs.TabPages.Cast<TabPage>().Single().Text);
      Assert.Same(control.tabs.TabPages[0], plugin.Tab.Parent);
      var split = (SplitContainer)control.tabs.Parent.Parent;
      Assert.False(split.Panel2Collapsed);
      // Showing a plug-in tab expands the second panel with its splitter at 450. Releasing the
      // plugin removes the tab and collapses the panel again.
      Assert.Equal(450, split.SplitterDistance);
      plugin.Release();
      Assert.Empty(control.tabs.TabPages);
      Assert.True(split.Panel2Collapsed);

      plugin.ContextEntry().Text = "Context";
      var menu = new ContextMenuStrip();
      plugin.ContextMenu(menu);
      Assert.Same(menu, control.imageBox.ContextMenuStrip);
      // Passing null restores the image box's own context menu, with the plugin's entry first.
      plugin.ContextMenu(null);
      Assert.Equal("Context", control.imageBox.ContextMenuStrip.Items[0].Text);

      string path = Host.Picture(".raw");
      // The .raw file cannot be opened until a format for that extension is registered.
      Assert.False(plugin.Open(path));
      plugin.Format(new ImageFormatInfo("Raw", new[] { ".raw" }, url => new GdiImageFile(url)));
      Assert.True(plugin.Open(path));
      Assert.Equal(path, plugin.File.Url);
      Assert.Equal(Path(path), plugin.Log.Last());
      Assert.True(plugin.Close());
      Assert.Null(control.ImageFile);
    }

    /// <summary>
    /// Builds the log entry that the plugin is expected to write after opening a file: "Opened:"
    /// followed by the file name only.
    /// </summary>
    private static string Path(string path) { return "Opened:" + System.IO.Path.GetFileName(path); }

    [Fact]
    public void EventsReachThePluginsWithTheirValues() {
      ProgramControl control = Host.Start();
      RecordingPlugin plugin = RecordingPlugin.Last;
      control.toolBar.Layers = new[] { Host.Layer("a"), Host.Layer("b") };
      Assert.Equal("b", plugin.Selected.Name);
      Host.MenuItem(control, "ShowObjectInformation").PerformClick();
      Assert.Equal("Item:ShowObjectInformation", plugin.Log.Last());
      // While any plugin vetoes, ReportProgramClosing returns false.
      plugin.VetoClosing = true;
      Assert.False(control.ReportProgramClosing());
      plugin.VetoClosing = false;
      Assert.True(control.ReportProgramClosing());
    }

    [Fact]
    public void ManagePluginsStoresTheStatesAndTheDialogLayout() {
      ProgramControl control = Host.Start();
      Host.WhileShown<ManagePluginsDialog>(() => ClickExtras(control, "ProgramMainMenu.ManagePlugins"), dialog => {
        var list = dialog.Controls.OfType<ListView>().Single();
        Assert.Equal(2, list.Items.Count);
        list.Items.Cast<ListViewItem>().Single(i => i.Text == "RecordingPlugin").Selected = true;
        // With RecordingPlugin selected, the single available context menu item is clicked, and
        // the test then expects the plugin to be stored as disabled.
        list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Available).PerformClick();
        dialog.NameColumnWidth = 123;
        dialog.DialogResult = DialogResult.OK;
      });
      ProgramConfiguration c = control.GetCurrentConfiguration();
      Assert.False(c.Plugins.Single(p => p.Name == typeof(RecordingPlugin).FullName).Enabled);
      Assert.Equal(123, c.ManagePluginsDialog.NameColumnWidth);
    }

    /// <summary>
    /// Finds the Extras top-level menu and its child item by their localized texts, then clicks the
    /// child.
    /// </summary>
    internal static void ClickExtras(ProgramControl control, string key) {
      var extras = control.mainMenu.InnerControl.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == Internals.Strings["ProgramMainMenu.Extras"]);
      extras.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == Internals.Strings[key]).PerformClick();
    }
  }
}
