namespace ValvaRio.CognitionMaster.VisualComponents
{
   using System.Windows.Forms;

   using ValvaRio.VisualComponents;

   /// <summary>
   /// Specifies context menu of the program.
   /// </summary>
   public sealed class ProgramContextMenu
   {
      #region Fields

      /// <summary>
      /// The inner strip is reachable only inside this assembly, so other code adds items through
      /// CreateEntry.
      /// </summary>
      private ContextMenuStripEx cms;

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ProgramContextMenu"/> class.
      /// </summary>
      public ProgramContextMenu()
      {
         this.cms = new ContextMenuStripEx();
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets the inner context menu.
      /// </summary>
      /// <value>
      /// The inner context menu.
      /// </value>
      internal ContextMenuStripEx _InnerContextMenu
      {
         get { return this.cms; }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Creates a new menu entry.
      /// </summary>
      /// <returns>
      /// A new menu entry.
      /// </returns>
      public MenuEntry CreateEntry()
      {
         // Each entry is added at the end, so items appear in the order they are created.
         var item = new ToolStripMenuItem();

         this.cms.Items.Add(item);

         return new MenuEntry(item);
      }

      /// <summary>
      /// Disposes the current instance.
      /// </summary>
      public void Dispose()
      {
         // Disposing the strip also disposes the items added through CreateEntry.
         this.cms.Dispose();
      }

      #endregion
   }
}
