/*
 * Shows the program settings on a single "General" tab and lets the user edit them: one drop-down
 * for the interface language and two colour swatches, each paired with a link label. The public
 * properties read and write the controls directly, so the swatch BackColor and the combo box index
 * are the only stored state. A caller sets them before showing the dialog and reads them back
 * after it closes with OK. Clicking a swatch or its link opens a ColorDialog that writes back only
 * on OK, and Escape or Enter on the wired controls sets the dialog result through
 * OnInternalKeyDown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValvaRio.CognitionMaster.VisualComponents;
using ValvaRio.Globalization;
using ValvaRio.Resources;
using ValvaRio.VisualComponents;
using ValvaRio.VisualComponents.Dialogs;

namespace ValvaRio.CognitionMaster.VisualComponents.Dialogs {
    /// <summary>
    /// Stellt einen Dialog dar, der Programmeinstellungen anzeigt und bearbeiten kann.
    /// </summary>
    public sealed class EditConfigurationDialog : Dialog {
        /// <summary>
        /// These are lookup keys into Internals.Strings, not display text; the localized text comes
        /// from that table at construction time.
        /// </summary>
        private const String DefaultColor = "EditConfigurationDialog.DefaultColor";
        private const String DefaultText = "EditConfigurationDialog.DefaultText";
        private const String UiLanguage = "EditConfigurationDialog.UiLanguage";
        private const String Automatic = "EditConfigurationDialog.Automatic";
        private const String HighColor = "EditConfigurationDialog.HighColor";
        private const String General = "EditConfigurationDialog.General";
        private const String English = "EditConfigurationDialog.English";
        private const String German = "EditConfigurationDialog.German";
        private const String Cancel = "EditConfigurationDialog.Cancel";
        private const String Ok = "EditConfigurationDialog.Ok";

        /// <summary>
        /// The two panels double as colour storage, and the labels and combo box are the editing
        /// surface for the same values.
        /// </summary>
        private LinkLabel     lblHighlightObjectColor;
        private LinkLabel lblDefaultObjectColor;
        private Panel     pnlHighlightObjectColor;
        private Panel     pnlDefaultObjectColor;
        private ComboBox  cmbLanguage;
        private TabPage   tpGeneral;
        private Label     lblLanguage;
        private Button    btnCancel;
        private TabControlEx     tc;
        private HSeparator     hs;
        private Button         btnOk;

        /// <summary>
        /// Holt oder setzt die Hintergrundfarbe, die Objektinstanzen zugewiesen wird, denen beim Erstellen keine Farbe
        /// zugewiesen wurde.
        /// </summary>
        public Color DefaultObjectColor {
            // There is no separate backing field: the swatch's BackColor is the value, so what the
            // caller assigns is exactly what the user sees and edits.
            get { return pnlDefaultObjectColor.BackColor; }
            set { pnlDefaultObjectColor.BackColor = value; }
        }
        /// <summary>
        /// Holt oder setzt die Hervorhebungsfarbe.
        /// </summary>
        public Color HighlightObjectColor {
            get { return pnlHighlightObjectColor.BackColor; }
            set { pnlHighlightObjectColor.BackColor = value; }
        }
        /// <summary>
        /// Holt oder setzt die Sprache der Benutzeroberfl&#228;che.
        /// </summary>
        public Language Language {
            // The value goes through the combo box index. For example, setting German selects
            // index 2 via SetLanguage, and reading it back maps index 2 to German in GetLanguage.
            get { return GetLanguage(); }
            set { SetLanguage(value); }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der EditConfigurationDialog-Klasse.
        /// </summary>
        public EditConfigurationDialog() {
            // Eigenschaften setzen
            Text         = Internals.Strings[DefaultText];
            Image        = TangoIconSet.LoadIcon(TangoIcon.PreferencesSystem);
            // The absolute bounds given to every control below are laid out for this 600×280
            // client area.
            ClientSize   = new Size(600, 280);

            // Allgemein-TabPage erstellen
            tpGeneral          = new TabPage();
            tpGeneral.Text     = Internals.Strings[General];
            // TabControl erstellen
            tc = new TabControlEx();
            // SetStyle with Selectable false keeps keyboard focus from landing on the tab strip
            // itself.
            tc.SetStyle(ControlStyles.Selectable, false);
            tc.SetBounds(6, 6, 588, 215);
            tc.TabPages.Add(tpGeneral);
            AddControl(tc);
            tc.KeyDown += OnInternalKeyDown;

            lblLanguage            = new Label();
            lblLanguage.Text       = Internals.Strings[UiLanguage];
            lblLanguage.SetBounds(17, 24, 180, 15);
            lblLanguage.Parent     = tpGeneral;
            cmbLanguage            = new ComboBox();
            // The order of these three items defines the index mapping used by GetLanguage and
            // SetLanguage: 0 is Automatic, 1 is English and 2 is German. Adding or reordering
            // items requires changing both methods.
            cmbLanguage.Items.Add(Internals.Strings[Automatic]);
            cmbLanguage.Items.Add(Internals.Strings[English]);
            cmbLanguage.Items.Add(Internals.Strings[German]);
            // DropDownList rules out typed text, so the selection can only be one of the three
            // items or none.
            cmbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLanguage.SetBounds(20, 40, 180, 22);
            cmbLanguage.Parent     = tpGeneral;
            // This starts on Automatic, so Language reads Automatic if the caller never sets it.
            cmbLanguage.SelectedIndex = 0;

            hs        = new HSeparator();
            hs.SetBounds(20, 89, 540, 2);
            hs.Parent = tpGeneral;
            
            pnlDefaultObjectColor                  = new Panel();
            pnlDefaultObjectColor.BorderStyle      = BorderStyle.FixedSingle;
            pnlDefaultObjectColor.SetBounds(20, 110, 16, 16);
            pnlDefaultObjectColor.Parent           = tpGeneral;
            // The swatch Click and the link's LinkClicked both call the same editor, so either one
            // opens the colour picker.
            pnlDefaultObjectColor.Click           += (sender, e) => EditDefaultObjectColor();
            
            lblDefaultObjectColor                  = new LinkLabel();
            lblDefaultObjectColor.Text             = Internals.Strings[DefaultColor];
            lblDefaultObjectColor.TextAlign        = ContentAlignment.MiddleLeft;
            lblDefaultObjectColor.SetBounds(40, 109, 520, 16);
            lblDefaultObjectColor.Parent           = tpGeneral;
            lblDefaultObjectColor.LinkClicked     += (sender, e) => EditDefaultObjectColor();
            // The colour panels get no KeyDown handler; only the link labels forward Escape and
            // Enter for this row.
            lblDefaultObjectColor.KeyDown         += OnInternalKeyDown;
            
            pnlHighlightObjectColor                  = new Panel();
            pnlHighlightObjectColor.BorderStyle      = BorderStyle.FixedSingle;
            pnlHighlightObjectColor.SetBounds(20, 130, 16, 16);
            pnlHighlightObjectColor.Parent           = tpGeneral;
            pnlHighlightObjectColor.Click           += (sender, e) => EditHighlightObjectColor();
            
            lblHighlightObjectColor                  = new LinkLabel();
            lblHighlightObjectColor.Text             = Internals.Strings[HighColor];
            lblHighlightObjectColor.TextAlign        = ContentAlignment.MiddleLeft;
            lblHighlightObjectColor.SetBounds(40, 129, 520, 16);
            lblHighlightObjectColor.Parent           = tpGeneral;
            lblHighlightObjectColor.LinkClicked     += (sender, e) => EditHighlightObjectColor();
            lblHighlightObjectColor.KeyDown         += OnInternalKeyDown;

            btnOk                  = new Button();
            btnOk.Text             = Internals.Strings[Ok];
            btnOk.SetBounds(388, 239, 100, 22);
            btnOk.FlatStyle        = FlatStyle.System;
            // Both buttons only assign DialogResult, the same values the key handler sets for
            // Enter and Escape.
            btnOk.Click           += (sender, e) => DialogResult = DialogResult.OK;
            btnOk.KeyDown         += OnInternalKeyDown;
            AddControl(btnOk);

            btnCancel              = new Button();
            btnCancel.Text         = Internals.Strings[Cancel];
            btnCancel.SetBounds(494, 239, 100, 22);
            btnCancel.FlatStyle    = FlatStyle.System;
            btnCancel.Click       += (sender, e) => DialogResult = DialogResult.Cancel;
            btnCancel.KeyDown     += OnInternalKeyDown;
            AddControl(btnCancel);
            
            // Autoskalierung
            PerformAutoScale();
        }

        /// <summary>
        /// Freigabe ausstehender Ressourcen und andere Bereinigungsvorg&#228;nge.
        /// </summary>
        public override void Dispose() {
            // An early return makes a second Dispose call a no-op instead of disposing the child
            // controls again.
            if (IsDisposed)
                return;

            // The child controls are disposed one by one before base.Dispose runs.
            lblHighlightObjectColor.Dispose();
            pnlHighlightObjectColor.Dispose();
            lblDefaultObjectColor.Dispose();
            pnlDefaultObjectColor.Dispose();
            lblLanguage.Dispose();
            cmbLanguage.Dispose();
            tpGeneral.Dispose();
            btnCancel.Dispose();
            btnOk.Dispose();
            tc.Dispose();
            hs.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Verarbeitet das KeyDown-Ereignis der Steuerelemente des Dialoges.
        /// </summary>
        /// <param name="sender">Die Instanz, die die Methode aufgerufen hat.</param>
        /// <param name="e">Ein <see cref="KeyEventArgs" />, das die Ereignisdaten enth&#228;lt.</param>
        private void OnInternalKeyDown(object sender, KeyEventArgs e) {
            // Escape cancels from any control this handler is attached to. SuppressKeyPress and
            // Handled stop the key from reaching the control as well.
            if (e.KeyData == Keys.Escape) {
                e.SuppressKeyPress = true;
                e.Handled = true;

                DialogResult = DialogResult.Cancel;
            }
            // Enter accepts everywhere except on the Cancel button. There the key is left
            // unhandled, so pressing Enter while Cancel has focus is not turned into OK by this
            // handler.
            if (e.KeyData == Keys.Return && sender != btnCancel) {
                e.SuppressKeyPress = true;
                e.Handled = true;

                DialogResult = DialogResult.OK;
            }
        }
        /// <summary>
        /// Bearbeitet die Hintergrundfarbe, die Objektinstanzen zugewiesen wird, denen beim Erstellen keine Farbe zugewiesen
        /// wurde.
        /// </summary>
        private void EditDefaultObjectColor() {
            // Farbauswahldialog erstellen
            ColorDialog cd = new ColorDialog();
            // The picker starts on the swatch's current colour. Only an OK result overwrites the
            // swatch, so cancelling keeps the previous value.
            cd.Color         = pnlDefaultObjectColor.BackColor;
            // AnyColor lets the picker show every available colour, not just the basic set.
            cd.AnyColor      = true;
            // Farbauswahldialog anzeigen
            if (cd.ShowDialog() == DialogResult.OK)
                pnlDefaultObjectColor.BackColor = cd.Color;
            // Farbauswahldialog freigeben
            cd.Dispose();
        }
        /// <summary>
        /// Bearbeitet die Hervorhebungsfarbe.
        /// </summary>
        private void EditHighlightObjectColor() {
            // Farbauswahldialog erstellen
            ColorDialog cd = new ColorDialog();
            // This mirrors EditDefaultObjectColor for the highlight swatch: it opens on the
            // current colour and writes back only on OK.
            cd.Color         = pnlHighlightObjectColor.BackColor;
            cd.AnyColor      = true;
            // Farbauswahldialog anzeigen
            if (cd.ShowDialog() == DialogResult.OK)
                pnlHighlightObjectColor.BackColor = cd.Color;
            // Farbauswahldialog freigeben
            cd.Dispose();
        }
        /// <summary>
        /// Gibt die Sprache der Benutzeroberfl&#228;che zur&#252;ck, die im Dialog ausgew&#228;hlt wird.
        /// </summary>
        private Language GetLanguage() {
            // The index-to-language mapping must match the item order set in the constructor.
            if (cmbLanguage.SelectedIndex == 0)
                return Language.Automatic;
            if (cmbLanguage.SelectedIndex == 1)
                return Language.English;
            if (cmbLanguage.SelectedIndex == 2)
                return Language.German;
            // Any other index, including -1 when nothing is selected, is reported as Automatic.
            return Language.Automatic;
        }
        /// <summary>
        /// Setzt die Sprache der Benutzeroberfl&#228;che, die im Dialog ausgew&#228;hlt wird.
        /// </summary>
        /// <param name="language">Die Sprache der Benutzeroberfl&#228;che.</param>
        private void SetLanguage(Language language) {
            // A language value without a case here selects index 0. Reading the property back then
            // yields Automatic rather than the value that was assigned.
            switch (language) {
                case Language.Automatic:
                    cmbLanguage.SelectedIndex = 0;
                    break;
                case Language.English:
                    cmbLanguage.SelectedIndex = 1;
                    break;
                case Language.German:
                    cmbLanguage.SelectedIndex = 2;
                    break;
                default:
                    cmbLanguage.SelectedIndex = 0;
                    break;
            }
        }
    }
}
