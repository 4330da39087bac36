namespace ValvaRio.CognitionMaster.Plugging {
	/// <summary>
	/// Represents a plugin callback invokation method
	/// </summary>
	public delegate void PluginCallback(Plugin sender, ref PluginMessage msg);
}
