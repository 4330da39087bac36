using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Windows.Forms;
using ValvaRio.Globalization;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;
using ValvaRio.VisualComponents.Dialogs;

namespace ValvaRio.CognitionMaster.VisualComponents.Dialogs {
    /// <summary>
    /// Stellt einen Dialog dar, der &#214;bersetzungsfehler anzeigt.
    /// </summary>
    public sealed class CompilerErrorsDialog : Dialog {
        /// <summary>
        /// Client area size in unscaled units; PerformAutoScale at the end of the constructor
        /// adjusts the controls for the current display.
        /// </summary>
        private readonly static Size DEFAULT_SIZE = new Size(800, 500);

        private const String DefaultText = "CompilerErrorsDialog.DefaultText";
        private const String Description = "CompilerErrorsDialog.Description";
        private const String Error = "CompilerErrorsDialog.Error";
        private const String Type = "CompilerErrorsDialog.Type";
        private const String Line = "CompilerErrorsDialog.Line";
        private const String Ok = "CompilerErrorsDialog.Ok";

        private HSeparator     hs;
        private Button         btnOk;
        private ListView       lv;
        private Panel          pnl;

        /// <summary>
        /// Holt oder setzt die Gr&#246;&#223;e des Dialoges.
        /// </summary>
        public new Size Size {
            get { return base.Size; }
            set { base.Size = value; }
        }
        /// <summary>
        /// Holt oder setzt die Breite der Spalte Typ.
        /// </summary>
        public int TypeColumnWidth {
            // Index 0 is the type column because CreateColumns adds the columns in the order type,
            // line, error, description. Reordering there shifts all four width properties.
            get { return lv.Columns[0].Width; }
            set { lv.Columns[0].Width = value; }
        }
        /// <summary>
        /// Holt oder setzt die Breite der Spalte Zeile.
        /// </summary>
        public int LineColumnWidth {
            get { return lv.Columns[1].Width; }
            set { lv.Columns[1].Width = value; }
        }
        /// <summary>
        /// Holt oder setzt die Breite der Spalte Fehler.
        /// </summary>
        public int ErrorColumnWidth {
            get { return lv.Columns[2].Width; }
            set { lv.Columns[2].Width = value; }
        }
        /// <summary>
        /// Holt oder setzt die Breite der Spalte Beschreibung.
        /// </summary>
        public int DescriptionColumnWidth {
            get { return lv.Columns[3].Width; }
            set { lv.Columns[3].Width = value; }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der CompilerErrorsDialog-Klasse.
        /// </summary>
        public CompilerErrorsDialog() {
            // Eigenschaften setzen
            Text         = Internals.Strings[DefaultText];
            // Window icon only; the icons in the list rows come from the image list built in
            // CreateImageList.
            Image        = TangoIconSet.LoadIcon(TangoIcon.DialogWarning);
            ClientSize   = DEFAULT_SIZE;
            Resizable    = true;

            lv             = new ListView();
            lv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Keeps the selected row visible while focus is on the OK button.
            lv.HideSelection = false;
            lv.Dock        = DockStyle.Fill;
            lv.FullRowSelect = true;
            lv.View        = View.Details;
            lv.MultiSelect = false;
            // Escape and Return in the list close the dialog just as they do on the button.
            lv.KeyDown    += OnInternalKeyDown;
            AddControl(lv);

            // Panel erstellen 
            pnl      = new Panel();
            pnl.Dock = DockStyle.Bottom;
            // Height of the button strip: a 2-pixel separator at the top, with the button placed
            // 20 pixels down inside it.
            pnl.Height = 62;
            AddControl(pnl);

            hs        = new HSeparator();
            hs.Dock   = DockStyle.Top;
            hs.Parent = pnl;
            hs.Height = 2;

            btnOk                  = new Button();
            btnOk.Text             = Internals.Strings[Ok];
            // The x position 690 plus width 100 leaves a 10-pixel margin in the 800-wide client
            // area. The right anchor keeps that margin when the dialog is resized.
            btnOk.SetBounds(690, 20, 100, 22);
            btnOk.FlatStyle        = FlatStyle.System;
            btnOk.Anchor           = AnchorStyles.Right;
            btnOk.Parent           = pnl;
            btnOk.Click           += (sender, e) => DialogResult = DialogResult.OK;
            btnOk.KeyDown         += OnInternalKeyDown;

            // The image list must exist before any row sets ImageIndex in ShowDialog.
            CreateImageList();
            // Spalten erstellen
            CreateColumns();
            // Autoskalierung
            PerformAutoScale();
        }

        /// <summary>
        /// Zeigt den Dialog mit der festgelegten Position vor dem aktuellen Fenster an und reaktiviert ihn von einem beliebigen
        /// Eigent&#252;merfenster aus.
        /// </summary>
        /// <returns>Einer der <see cref="DialogResult" />-Werte.</returns>
        public override DialogResult ShowDialog() {
            // Calling ShowDialog with no arguments shows the dialog with an empty list.
            return ShowDialog(new CompilerErrorCollection());
        }
        /// <summary>
        /// Zeigt den Dialog mit der festgelegten Position vor dem aktuellen Fenster an und reaktiviert ihn von einem beliebigen
        /// Eigent&#252;merfenster aus.
        /// </summary>
        /// <param name="errors">Die angezeigten &#220;bersetzungsfehler.</param>
        /// <returns>Einer der <see cref="DialogResult" />-Werte.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="errors" /> ist null.</exception>
        public DialogResult ShowDialog(CompilerErrorCollection errors) {
            // Throws ArgumentNullException for a null collection before the previous contents of
            // the list are cleared.
            Accessory.EnsureNotNull("errors", errors);

            // Clearing first means reusing the dialog never keeps rows from an earlier call.
            lv.Items.Clear();

            for (int i = 0; i < errors.Count; i++)
                if (errors[i] != null) {
                    // The item's own text fills the type column and stays empty; the column shows
                    // only the image. The three sub-items that follow fill the line, error and
                    // description columns in that order.
                    ListViewItem lvi = new ListViewItem();
                    lvi.SubItems.Add(errors[i].Line.ToString());
                    lvi.SubItems.Add(errors[i].ErrorNumber);
                    lvi.SubItems.Add(errors[i].ErrorText);
                    // Warnings use image 0 and errors use image 1, matching the order in which
                    // CreateImageList adds the icons.
                    if (errors[i].IsWarning)
                        lvi.ImageIndex = 0;
                    else
                        lvi.ImageIndex = 1;
                    lv.Items.Add(lvi);
                }

            // Erst jetzt wird der Dialog angezeigt.
            return base.ShowDialog();
        }
        /// <summary>
        /// Freigabe ausstehender Ressourcen und andere Bereinigungsvorg&#228;nge.
        /// </summary>
        public override void Dispose() {
            if (IsDisposed)
                return;

            // The icons are disposed one by one before the list that holds them is disposed.
            for (int i = 0; i < lv.SmallImageList.Images.Count; i++)
                lv.SmallImageList.Images[i].Dispose();
            lv.SmallImageList.Dispose();
            btnOk.Dispose();
            pnl.Dispose();
            hs.Dispose();
            lv.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Verarbeitet das KeyDown-Ereignis der Steuerelemente des Dialoges.
        /// </summary>
        /// <param name="sender">Die Instanz, die die Methode aufgerufen hat.</param>
        /// <param name="e">Ein <see cref="KeyEventArgs" />, das die Ereignisdaten enth&#228;lt.</param>
        private void OnInternalKeyDown(object sender, KeyEventArgs e) {
            // Escape cancels and Return confirms from any control wired to this handler.
            // Suppressing the key press stops the control from also processing it.
            if (e.KeyData == Keys.Escape) {
                e.SuppressKeyPress = true;
                e.Handled = true;

                DialogResult = DialogResult.Cancel;
            }
            if  (e.KeyData == Keys.Return) {
                e.SuppressKeyPress = true;
                e.Handled = true;

                DialogResult = DialogResult.OK;
            }
        }
        /// <summary>
        /// Erstellt die Spalten der <see cref="ListView" />.
        /// </summary>
        private void CreateColumns() {
            // Clearing first lets the method run again without duplicating columns.
            lv.Columns.Clear();

            ColumnHeader cht = new ColumnHeader(); // Typ
            // Base widths 30, 90, 125 and 510 are multiplied by the scaling factor. For example,
            // with a factor of 1.5 the type column becomes 45 pixels wide.
            cht.Width        = (int)(30f * OptimalScalingFactor);
            cht.Text         = Internals.Strings[Type];
            cht.TextAlign    = HorizontalAlignment.Center;
            ColumnHeader chl = new ColumnHeader(); // Zeile
            chl.Width        = (int)(90f * OptimalScalingFactor);
            chl.Text         = Internals.Strings[Line];
            chl.TextAlign    = HorizontalAlignment.Center;
            ColumnHeader che = new ColumnHeader(); // Fehler
            che.Width        = (int)(125f * OptimalScalingFactor);
            che.Text         = Internals.Strings[Error];
            che.TextAlign    = HorizontalAlignment.Center;
            ColumnHeader chb = new ColumnHeader(); // Beschreibung
            chb.Text         = Internals.Strings[Description];
            chb.Width        = (int)(510f * OptimalScalingFactor);
            chb.TextAlign    = HorizontalAlignment.Left;

            lv.Columns.Add(cht);
            lv.Columns.Add(chl);
            lv.Columns.Add(che);
            lv.Columns.Add(chb);
        }
        /// <summary>
        /// Erstellt die <see cref="ImageList" />.
        /// </summary>
        private void CreateImageList() {
            // The icon size follows the list's font height, so the icons match the row height at
            // any scaling.
            int size            = (int)lv.Font.GetHeight();
            lv.SmallImageList            = new ImageList();
            lv.SmallImageList.ImageSize  = new Size(size, size);
            // 32-bit depth keeps the alpha channel of the icons.
            lv.SmallImageList.ColorDepth = ColorDepth.Depth32Bit;
            lv.SmallImageList.Images.Add(TangoIconSet.LoadIcon(TangoIcon.DialogWarning));
            lv.SmallImageList.Images.Add(TangoIconSet.LoadIcon(TangoIcon.DialogError));
        }
    }
}
