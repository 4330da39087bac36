/*
 * Attribute holding one read-only flag, DefaultEnabled, fixed by its constructor argument.
 */
using System;

namespace ValvaRio.CognitionMaster.Plugging {
  public sealed class PluginDefaultEnabledAttribute : Attribute {
    public bool DefaultEnabled { get { return this.defaultEnabled; } }

    public PluginDefaultEnabledAttribute(bool defaultEnabled) {
      this.defaultEnabled = defaultEnabled;
    }

    private bool defaultEnabled;
  }
}
