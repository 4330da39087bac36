namespace ValvaRio.CognitionMaster.Plugging {
  /// <summary>
  /// Identifies a module by display name, type name, version, product and location.
  /// </summary>
  public struct PluginName {
    /// <summary>
    /// Fully qaulified name for class containing the plugin class.
    /// </summary>
    public string FullName { get { return this.fullName; } set { this.fullName = value; } }
    public string Location { get { return this.location; } set { this.location = value; } }
    /// <summary>
    /// Friendly name to show to the user.
    /// </summary>
    public string Name { get { return this.name; } set { this.name = value; } }
    /// <summary>
    /// Product to which the plugin belongs.
    /// </summary>
    public string Product { get { return this.product; } set { this.product = value; } }
    /// <summary>
    /// Version for the containing assembly for this plugin.
    /// </summary>
    public string Version { get { return this.version; } set { this.version = value; } }
    /// <summary>
    /// True only when all five fields equal the empty string. A default-constructed value has null
    /// fields and is therefore not empty.
    /// </summary>
    public bool IsEmpty { get { return this.name == "" && this.fullName == "" && this.version == "" && this.product == "" && this.location == ""; } }
    public PluginName(string name, string fullName, string version, string product, string location) {
      this.fullName = fullName;
      this.location = location;
      this.version = version;
      this.product = product;
      this.name = name;
    }
    /// <summary>
    /// Returns a new instance each time, with every field set to the empty string.
    /// </summary>
    public static PluginName Empty { get { return new PluginName("", "", "", "", ""); } }
    /// <summary>
    /// The display name alone, for lists shown to the user.
    /// </summary>
    public override string ToString() { return this.name; }
    private string fullName, location, product, version, name;
  }
}
