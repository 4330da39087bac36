/*
 * Shows the user a list of plugins grouped by product, lets them switch each plugin between
 * activated and deactivated from a context menu, and on OK writes the choices back to each
 * plugin's Configuration.Enabled. ShowDialog(plugins) fills the list through CreateItems, which
 * adds one row per plugin in array order and puts it in a product group from FindCreateGroup. The
 * status column's text is the only record of the user's edits: SetActivated rewrites it,
 * UpdateContextMenu reads it, and the OK path converts it back to booleans. The write-back pairs
 * row i with plugins[i], so rows must stay in the order CreateItems added them.
 */
using ValvaRio.CognitionMaster.Plugging;
using ValvaRio.Imaging;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;
using ValvaRio.VisualComponents.Dialogs;
using System;
using System.Drawing;
using System.Windows.Forms;
using VC = ValvaRio.VisualComponents.VisualComponent;

namespace ValvaRio.CognitionMaster.VisualComponents.Dialogs {
  /// <summary>
  /// A dialog for managing plugins.
  /// </summary>
  public sealed class ManagePluginsDialog : Dialog {
    private ToolStripMenuItem tsmiDeactivate;
    private ToolStripMenuItem tsmiActivate;
    private ContextMenuStripEx cms;
    private Panel pnlButtons;

    private Button btnCancel;
    private HSeparator hs;
    private Button btnOk;
    private ListView lv;

    /// <summary>
    /// These hold the localized status texts. Status checks compare a row's text only against
    /// activated, so any other text counts as deactivated.
    /// </summary>
    private string deactivated;
    private string activated;

    /// <see cref="Control.Size"/>
    public new Size Size {
      get {
        return base.Size;
      }
      set {
        base.Size = value;
      }
    }

    /// <summary>
    /// Gets/sets the width (in pixels) of the plugin name column.
    /// </summary>
    public int NameColumnWidth {
      // Column indices follow the Add order in CreateColumns (name 0, status 1, version 2,
      // location 3), not the order the headers are created in.
      get {
        return this.lv.Columns[0].Width;
      }
      set {
        this.lv.Columns[0].Width = value;
      }
    }

    /// <summary>
    /// Gets/sets the width (in pixels) of the plugin status column.
    /// </summary>
    public int StatusColumnWidth {
      get {
        return this.lv.Columns[1].Width;
      }
      set {
        this.lv.Columns[1].Width = value;
      }
    }

    /// <summary>
    /// Gets/sets the width (in pixels) of the plugin version column.
    /// </summary>
    public int VersionColumnWidth {
      get {
        return this.lv.Columns[2].Width;
      }
      set {
        this.lv.Columns[2].Width = value;
      }
    }

    /// <summary>
    /// Gets/sets the width (in pixels) of the plugin location column.
    /// </summary>
    public int LocationColumnWidth {
      get {
        return this.lv.Columns[3].Width;
      }
      set {
        this.lv.Columns[3].Width = value;
      }
    }

    /// <summary>
    /// Initializes a new <see cref="ManagePluginsDialog"/>.
    /// </summary>
    public ManagePluginsDialog() {
      this.Text = Internals.Strings[DefaultText];
      this.Image = TangoIconSet.LoadIcon(TangoIcon.EmblemSystem);
      this.ClientSize = DEFAULT_SIZE;
      this.Resizable = true;

      this.tsmiActivate = new ToolStripMenuItem();
      this.tsmiActivate.Text = Internals.Strings[Activate];
      // Both items start hidden, and UpdateContextMenu shows at most one of them once a single row
      // is selected.
      this.tsmiActivate.Visible = false;
      this.tsmiActivate.Click += delegate (Object sender, EventArgs e) {
        this.SetActivated(true);
      };
      this.tsmiDeactivate = new ToolStripMenuItem();
      this.tsmiDeactivate.Text = Internals.Strings[Deactivate];
      this.tsmiDeactivate.Visible = false;
      this.tsmiDeactivate.Click += delegate (Object sender, EventArgs e) {
        this.SetActivated(false);
      };
      this.cms = new ContextMenuStripEx();
      this.cms.Items.Add(this.tsmiActivate);
      this.cms.Items.Add(this.tsmiDeactivate);

      this.lv = new ListView();
      this.lv.BorderStyle = BorderStyle.None;
      this.lv.ContextMenuStrip = this.cms;
      this.lv.HideSelection = false;
      this.lv.Dock = DockStyle.Fill;
      this.lv.FullRowSelect = true;
      this.lv.View = View.Details;
      this.lv.MultiSelect = false;
      this.AddControl(lv);
      this.lv.SelectedIndexChanged += delegate (Object sender, EventArgs e) {
        this.UpdateContextMenu();
      };
      // The list and both buttons share this handler, so Escape and Return act the same wherever
      // focus is.
      this.lv.KeyDown += OnInternalKeyDown;

      this.pnlButtons = new Panel();
      this.pnlButtons.Dock = DockStyle.Bottom;
      this.pnlButtons.Height = 62;
      this.AddControl(pnlButtons);

      this.hs = new HSeparator();
      this.hs.Dock = DockStyle.Top;
      this.hs.Parent = pnlButtons;
      this.hs.Height = 2;

      this.btnOk = new Button();
      this.btnOk.Text = Internals.Strings[Ok];
      // The buttons use fixed positions inside the 62-pixel panel. With only the Right anchor they
      // keep their distance from the right edge as the dialog is resized.
      this.btnOk.SetBounds(580, 20, 100, 22);
      this.btnOk.FlatStyle = FlatStyle.System;
      this.btnOk.Anchor = AnchorStyles.Right;
      this.btnOk.Parent = pnlButtons;
      this.btnOk.Click += delegate (Object sender, EventArgs e) {
        this.DialogResult = DialogResult.OK;
      };
      this.btnOk.KeyDown += OnInternalKeyDown;

      this.btnCancel = new Button();
      this.btnCancel.Text = Internals.Strings[Cancel];
      this.btnCancel.SetBounds(690, 20, 100, 22);
      this.btnCancel.FlatStyle = FlatStyle.System;
      this.btnCancel.Anchor = AnchorStyles.Right;
      this.btnCancel.Parent = pnlButtons;
      this.btnCancel.Click += delegate (Object sender, EventArgs e) {
        this.DialogResult = DialogResult.Cancel;
      };
      this.btnCancel.KeyDown += OnInternalKeyDown;

      this.deactivated = Internals.Strings[Deactivated];
      this.activated = Internals.Strings[Activated];

      this.CreateColumns();
      this.PerformAutoScale();
    }

    /// <see cref="Form.ShowDialog()"/>
    public override DialogResult ShowDialog() {
      // The list is empty here, so even on OK the write-back loop runs zero times and nothing
      // changes.
      return ShowDialog(new PluginComposite[0]);
    }

    /// <see cref="Form.ShowDialog()"/>
    public DialogResult ShowDialog(PluginComposite[] plugins) {
      // A null array is rejected before any UI work. Null elements are caught one by one in
      // CreateItems.
      Accessory.EnsureNotNull("plugins", plugins);
      this.CreateItems(plugins);

      DialogResult result = base.ShowDialog();
      // Only OK commits the edits, so Cancel or Escape discards all toggles. For example, if row 2
      // shows the activated text, plugins[2].Configuration.Enabled becomes true; any other text
      // sets it to false.
      if (result == DialogResult.OK)
        for (int index = 0; index < plugins.Length; index++)
          if (this.lv.Items[index].SubItems[1].Text == activated)
            plugins[index].Configuration.Enabled = true;
          else
            plugins[index].Configuration.Enabled = false;

      return result;
    }

    /// <see cref="Form.Dispose()"/>
    public override void Dispose() {
      // Repeated Dispose calls return here instead of disposing the child controls twice.
      if (this.IsDisposed)
        return;

      this.tsmiDeactivate.Dispose();
      this.tsmiActivate.Dispose();
      this.pnlButtons.Dispose();
      this.btnCancel.Dispose();
      this.btnOk.Dispose();
      this.cms.Dispose();
      this.hs.Dispose();
      this.lv.Dispose();
      base.Dispose();
    }

    private void OnInternalKeyDown(Object sender, KeyEventArgs e) {
      // Setting DialogResult on a modal form closes it, so Escape ends the dialog as Cancel.
      if (e.KeyData == Keys.Escape) {
        e.SuppressKeyPress = true;
        e.Handled = true;
        this.DialogResult = DialogResult.Cancel;
      }
      // Return confirms everywhere except on the Cancel button, where the key is left to the
      // button.
      if (e.KeyData == Keys.Return && sender != this.btnCancel) {
        e.SuppressKeyPress = true;
        e.Handled = true;
        this.DialogResult = DialogResult.OK;
      }
    }

    private void CreateItems(PluginComposite[] plugins) {
      // Clearing first lets the same dialog be shown again with a different array without keeping
      // old rows or groups.
      this.lv.Groups.Clear();
      this.lv.Items.Clear();

      // This fallback group is added first, so it sits at index 0. Rows whose product has no group
      // go here.
      ListViewGroup group = new ListViewGroup(Internals.Strings[UnknownProducts]);
      this.lv.Groups.Add(group);

      ListViewGroup g;
      ListViewItem item;
      for (Int32 index = 0; index < plugins.Length; index++) {
        Accessory.EnsureNotNull("plugins[" + index + "]", plugins[index]);
        item = new ListViewItem();
        item.Text = plugins[index].Name.Name;
        item.SubItems.Add(GetStatus(plugins[index].Configuration.Enabled));
        item.SubItems.Add(plugins[index].Name.Version);
        item.SubItems.Add(plugins[index].Name.Location);

        // A null result means the product is null or empty, and the row falls back to the first
        // group.
        g = FindCreateGroup(plugins[index].Name.Product);
        if (g != null)
          item.Group = g;
        else
          item.Group = group;
        this.lv.Items.Add(item);
      }
    }

    private ListViewGroup FindCreateGroup(String product) {
      // Returning null here makes the caller use the fallback group instead of creating a group
      // with an empty header.
      if (product == null || product == "")
        return null;
      ListViewGroup group;
      String lprod = product.ToLower();
      // The match ignores case, so "Tools" and "TOOLS" share one group, headed by whichever
      // spelling came first. The loop also checks the fallback group at index 0.
      for (int index = 0; index < this.lv.Groups.Count; index++)
        if (lprod == this.lv.Groups[index].Header.ToLower())
          return this.lv.Groups[index];
      group = new ListViewGroup(product);
      // New groups go into sorted position instead of being appended, so products appear in header
      // order.
      this.lv.Groups.Insert(this.GetOptimalGroupIndex(group), group);
      return group;
    }

    /// <summary>
    /// The scan starts at 1 so the fallback group stays first. For example, with groups [fallback,
    /// "Alpha", "Gamma"] and new header "Beta", index 1 compares below and index 2 compares above,
    /// so 2 is returned. If no header sorts after it, Count is returned, which appends the group.
    /// </summary>
    private Int32 GetOptimalGroupIndex(ListViewGroup group) {
      for (int index = 1; index < this.lv.Groups.Count; index++)
        if (this.lv.Groups[index].Header.CompareTo(group.Header) > 0)
          return index;
      return this.lv.Groups.Count;
    }

    private void CreateColumns() {
      this.lv.Columns.Clear();

      ColumnHeader locationColumn = new ColumnHeader();
      locationColumn.Text = Internals.Strings[PluginLocation];
      // Widths are given at design scale and multiplied by the scaling factor, with the cast
      // cutting off the fraction. For example, a factor of 1.5 gives 555 pixels here.
      locationColumn.Width = (Int32) (370f * VC.OptimalScalingFactor);
      locationColumn.TextAlign = HorizontalAlignment.Left;

      ColumnHeader nameColumn = new ColumnHeader();
      nameColumn.Width = (Int32) (200f * VC.OptimalScalingFactor);
      nameColumn.Text = Internals.Strings[Name];
      nameColumn.TextAlign = HorizontalAlignment.Center;

      ColumnHeader statusColumn = new ColumnHeader();
      statusColumn.Width = (Int32) (100f * VC.OptimalScalingFactor);
      statusColumn.Text = Internals.Strings[Status];
      statusColumn.TextAlign = HorizontalAlignment.Center;

      ColumnHeader versionColumn = new ColumnHeader();
      versionColumn.Width = (Int32) (100f * VC.OptimalScalingFactor);
      versionColumn.Text = Internals.Strings[Version];
      versionColumn.TextAlign = HorizontalAlignment.Center;

      // This order fixes the column indices that the width properties and the SubItems[1] status
      // reads depend on.
      this.lv.Columns.Add(nameColumn);
      this.lv.Columns.Add(statusColumn);
      this.lv.Columns.Add(versionColumn);
      this.lv.Columns.Add(locationColumn);
    }

    private void UpdateContextMenu() {
      this.tsmiDeactivate.Visible = false;
      this.tsmiActivate.Visible = false;

      // MultiSelect is off, so the count is 0 or 1. With no selection both items stay hidden and
      // the menu is empty.
      if (this.lv.SelectedIndices.Count != 1)
        return;

      Boolean isActive;
      // The menu offers the opposite of the row's current status.
      if (this.lv.Items[this.lv.SelectedIndices[0]].SubItems[1].Text == activated)
        isActive = true;
      else
        isActive = false;
      this.tsmiDeactivate.Visible = isActive;
      this.tsmiActivate.Visible = !isActive;
    }

    /// <summary>
    /// The parameter shadows the activated field, so GetStatus below receives the bool and reads
    /// the field itself.
    /// </summary>
    private void SetActivated(bool activated) {
      if (this.lv.SelectedIndices.Count != 1)
        return;

      // Only the row text changes here. The plugin objects stay untouched until ShowDialog sees
      // OK.
      this.lv.SelectedItems[0].SubItems[1].Text = GetStatus(activated);
      // The menu is refreshed so that the opposite action is offered right away.
      this.UpdateContextMenu();
    }

    private string GetStatus(bool enabled) {
      if (enabled)
        return activated;
      else
        return deactivated;
    }

    /// <summary>
    /// This is the initial client size, applied in the constructor before the controls are added.
    /// </summary>
    private static readonly Size DEFAULT_SIZE = new Size(800, 500);

    /// <summary>
    /// These are keys looked up in Internals.Strings, not display text.
    /// </summary>
    private const String UnknownProducts = "ManagePluginsDialog.UnknownProducts";
    private const String PluginLocation = "ManagePluginsDialog.PluginLocation";
    private const String DefaultText = "ManagePluginsDialog.DefaultText";
    private const String Deactivated = "ManagePluginsDialog.Deactivated";
    private const String Deactivate = "ManagePluginsDialog.Deactivate";
    private const String Activated = "ManagePluginsDialog.Activated";
    private const String Activate = "ManagePluginsDialog.Activate";
    private const String Version = "ManagePluginsDialog.Version";
    private const String Status = "ManagePluginsDialog.Status";
    private const String Cancel = "ManagePluginsDialog.Cancel";
    private const String Name = "ManagePluginsDialog.Name";
    private const String Ok = "ManagePluginsDialog.Ok";
  }
}
