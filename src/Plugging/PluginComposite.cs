/*
 * Holds one plugin together with its name, configuration, enabled flag and tab page. The
 * constructor checks only configuration, with Accessory.EnsureNotNull, and copies its Enabled
 * value as the starting flag. Later changes to Enabled are not written back to the configuration,
 * and TabPage starts null.
 */
using System.Diagnostics.CodeAnalysis;

using ValvaRio.CognitionMaster.Configuration;

namespace ValvaRio.CognitionMaster.Plugging {
  public sealed class PluginComposite {
    public bool Enabled { get { return this.enabled; } set { this.enabled = value; } }
    public System.Windows.Forms.TabPage TabPage { get { return this.tabPage; } set { this.tabPage = value; } }
    public PluginConfiguration Configuration { get { return this.configuration; } }
    public PluginName Name { get { return this.name; } }
    public Plugin Plugin { get { return this.plugin; } }
    public PluginComposite(Plugin plugin, PluginName name, PluginConfiguration configuration) {
      Accessory.EnsureNotNull("configuration", configuration);
      this.configuration = configuration;
      this.plugin = plugin;
      this.name = name;
      this.enabled = configuration.Enabled;
      this.tabPage = null;
    }
    private System.Windows.Forms.TabPage tabPage;
    private bool enabled;
    private PluginConfiguration configuration;
    private PluginName name;
    private Plugin plugin;
  }
}
