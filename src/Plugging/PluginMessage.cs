/*
 * Mutable value type carrying one message: its kind, fixed at construction, two untyped
 * parameters, and a Result that always starts null. Because it is a struct, a receiver must take
 * it by ref for its writes to Result to reach the sender, as Plugin does. ToString returns only
 * the kind name.
 */
namespace ValvaRio.CognitionMaster.Plugging {
  public struct PluginMessage {
    public object LParam { get { return this.lparam; } set { this.lparam = value; } }
    public object HParam { get { return this.hparam; } set { this.hparam = value; } }
    public object Result { get { return this.result; } set { this.result = value; } }
    public PluginMessages Message { get { return this.message; } }
    public PluginMessage(PluginMessages message)
      : this(message, null, null) { }
    public PluginMessage(PluginMessages message, object lparam)
      : this(message, lparam, null) { }
    public PluginMessage(PluginMessages message, object lparam, object hparam) {
      this.message = message;
      this.lparam = lparam;
      this.hparam = hparam;
      this.result = null;
    }
    public override string ToString() { return this.message.ToString(); }
    private PluginMessages message;
    private object lparam;
    private object hparam;
    private object result;
  }
}
