// Stand-in for the maker's ValvaRio library, written for this program: the program's dialog window
// and the dialog that reports an unhandled exception.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValvaRio.VisualComponents.Dialogs {
  /// <summary>A modal dialog with the program's icon and caption.</summary>
  public class Dialog : Form {
    public Dialog() {
      Icon = Accessory.Icon;
      ShowIcon = Accessory.Icon != null;
      Text = Accessory.Title;
      ShowInTaskbar = false;
      MinimizeBox = false;
      MaximizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Resizable = false;
    }

    /// <summary>The picture shown at the dialog's top left, beside its caption.</summary>
    public Image Image { get { return image; } set { image = value; Invalidate(); } }

    public bool Resizable {
      get { return FormBorderStyle == FormBorderStyle.Sizable; }
      set { FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog; MaximizeBox = value; }
    }

    protected static float OptimalScalingFactor { get { return VisualComponent.OptimalScalingFactor; } }

    public void AddControl(Control control) { Controls.Add(control); }

    /// <summary>Scales the dialog and its controls from 96 dpi to the screen's resolution.</summary>
    public new void PerformAutoScale() {
      float factor = OptimalScalingFactor;
      if (factor != 1) Scale(new SizeF(factor, factor));
    }

    public new virtual DialogResult ShowDialog() { return base.ShowDialog(); }

    public new virtual void Dispose() { base.Dispose(); }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (image != null) e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
    }

    private Image image;
  }

  /// <summary>Shows an exception's message and details; the program goes on after OK.</summary>
  public sealed class UnhandledExceptionDialog : Dialog {
    public UnhandledExceptionDialog(Exception exception) {
      Accessory.EnsureNotNull("exception", exception);
      ClientSize = new Size(600, 340);
      Resizable = true;
      var message = new Label { Text = exception.Message, Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
      var details = new TextBox { Text = exception.ToString(), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
      AddControl(details);
      AddControl(message);
      AddControl(ok);
      AcceptButton = ok;
      CancelButton = ok;
    }

    public static void ShowDialogShortcut(Exception exception) {
      using (var dialog = new UnhandledExceptionDialog(exception)) dialog.ShowDialog();
    }
  }
}
