namespace ValvaRio.CognitionMaster.VisualComponents
{
   using System;
   using System.ComponentModel;
   using System.Windows.Forms;

   using ValvaRio.Imaging.Segmentation;
   using ValvaRio.VisualComponents;

   /// <summary>
   /// Defines a base class for controls of the program.
   /// </summary>
   public abstract class ProgramControlBase
      : BoxedControl<ControlEx>
   {
      #region Fields

      /// <summary>
      /// Each event keeps its own delegate field with explicit add and remove, so these events stay
      /// apart from the events of the same names on the boxed control.
      /// </summary>
      private ImageBoxMouseEventHandler mouseDoubleClick;

      private ImageObjectEventHandler mouseEnterObject;

      private ImageObjectEventHandler mouseLeaveObject;

      private ImageBoxMouseEventHandler mouseClick;

      private ImageBoxMouseEventHandler mouseWheel;

      private CancelEventHandler imageFileClosing;

      private ItemClickedEventHandler itemClicked;

      private ImageBoxMouseEventHandler mouseDown;

      private ImageBoxMouseEventHandler mouseMove;

      private EventHandler selectedObjectsChanged;

      private EventHandler displayedImageChanged;

      private ImageBoxMouseEventHandler mouseUp;

      private EventHandler selectedLayerChanged;

      private EventHandler clientSizeChanged;

      private KeyPressEventHandler keyPress;

      private PaintEventHandler paintBuffer;

      private EventHandler imageFileClosed;

      private EventHandler imageFileOpened;

      private EventHandler cursorChanged;

      private EventHandler exitRequested;

      private EventHandler mouseEnter;

      private EventHandler mouseLeave;

      private KeyEventHandler keyDown;

      private PaintEventHandler paint;

      private EventHandler lostFocus;

      private EventHandler gotFocus;

      private KeyEventHandler keyUp;

      #endregion

      #region Events

      /// <summary>
      /// Occurs when the size of the client area has changed.
      /// </summary>
      public event EventHandler ClientSizeChanged
      {
         // Handlers are combined with the usual delegate rules; a handler added twice runs twice
         // and one remove takes off one copy.
         add { this.clientSizeChanged += value; }

         remove { this.clientSizeChanged -= value; }
      }

      /// <summary>
      /// Occurs when the mouse cursor moved set to a different shape.
      /// </summary>
      public event EventHandler CursorChanged
      {
         add { this.cursorChanged += value; }

         remove { this.cursorChanged -= value; }
      }

      /// <summary>
      /// Occurs when the image displayed was changed.
      /// </summary>
      public event EventHandler DisplayedImageChanged
      {
         add { this.displayedImageChanged += value; }

         remove { this.displayedImageChanged -= value; }
      }

      /// <summary>
      /// Occurs when an exit has been requested.
      /// </summary>
      public event EventHandler ExitRequested
      {
         add { this.exitRequested += value; }

         remove { this.exitRequested -= value; }
      }

      /// <summary>
      /// Occurs when the control has received input focus.
      /// </summary>
      public event EventHandler GotFocus
      {
         add { this.gotFocus += value; }

         remove { this.gotFocus -= value; }
      }

      /// <summary>
      /// Occurs after an image file has been closed.
      /// </summary>
      public event EventHandler ImageFileClosed
      {
         add { this.imageFileClosed += value; }

         remove { this.imageFileClosed -= value; }
      }

      /// <summary>
      /// Occurs before an image file is closed.
      /// </summary>
      public event CancelEventHandler ImageFileClosing
      {
         // Handlers may set Cancel; the caller reads it after the raise to decide whether to
         // close.
         add { this.imageFileClosing += value; }

         remove { this.imageFileClosing -= value; }
      }

      /// <summary>
      /// Occurs after an image file has been opened.
      /// </summary>
      public event EventHandler ImageFileOpened
      {
         add { this.imageFileOpened += value; }

         remove { this.imageFileOpened -= value; }
      }

      /// <summary>
      /// Occurs when a toolbar item has been clicked.
      /// </summary>
      public event ItemClickedEventHandler ItemClicked
      {
         add { this.itemClicked += value; }

         remove { this.itemClicked -= value; }
      }

      /// <summary>
      /// Occurs when a key is pressed or held down.
      /// </summary>
      public event KeyEventHandler KeyDown
      {
         add { this.keyDown += value; }

         remove { this.keyDown -= value; }
      }

      /// <summary>
      /// Occurs when a keystroke representing a printable character is sent to the control.
      /// </summary>
      public event KeyPressEventHandler KeyPress
      {
         add { this.keyPress += value; }

         remove { this.keyPress -= value; }
      }

      /// <summary>
      /// Occurs when a key is released.
      /// </summary>
      public event KeyEventHandler KeyUp
      {
         add { this.keyUp += value; }

         remove { this.keyUp -= value; }
      }

      /// <summary>
      /// Occurs when the control has lost input focus.
      /// </summary>
      public event EventHandler LostFocus
      {
         add { this.lostFocus += value; }

         remove { this.lostFocus -= value; }
      }

      /// <summary>
      /// Occurs when a mouse button is clicked.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseClick
      {
         add { this.mouseClick += value; }

         remove { this.mouseClick -= value; }
      }

      /// <summary>
      /// Occurs when the mouse button is double-clicked.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseDoubleClick
      {
         add { this.mouseDoubleClick += value; }

         remove { this.mouseDoubleClick -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer is over the control and a mouse button is pressed.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseDown
      {
         add { this.mouseDown += value; }

         remove { this.mouseDown -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer enters the control.
      /// </summary>
      public event EventHandler MouseEnter
      {
         add { this.mouseEnter += value; }

         remove { this.mouseEnter -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer enters an image object.
      /// </summary>
      public event ImageObjectEventHandler MouseEnterObject
      {
         add { this.mouseEnterObject += value; }

         remove { this.mouseEnterObject -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer leaves the control.
      /// </summary>
      public event EventHandler MouseLeave
      {
         add { this.mouseLeave += value; }

         remove { this.mouseLeave -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer leaves an image object.
      /// </summary>
      public event ImageObjectEventHandler MouseLeaveObject
      {
         add { this.mouseLeaveObject += value; }

         remove { this.mouseLeaveObject -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer moves over the control.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseMove
      {
         add { this.mouseMove += value; }

         remove { this.mouseMove -= value; }
      }

      /// <summary>
      /// Occurs when the mouse pointer is over the control and a mouse button is released.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseUp
      {
         add { this.mouseUp += value; }

         remove { this.mouseUp -= value; }
      }

      /// <summary>
      /// Occurs when the mouse wheel moves while the control has focus.
      /// </summary>
      public event ImageBoxMouseEventHandler MouseWheel
      {
         add { this.mouseWheel += value; }

         remove { this.mouseWheel -= value; }
      }

      /// <summary>
      /// Occurs when the control must be repainted.
      /// </summary>
      public event PaintEventHandler Paint
      {
         add { this.paint += value; }

         remove { this.paint -= value; }
      }

      /// <summary>
      /// Occurs when the buffer may be painted.
      /// </summary>
      public event PaintEventHandler PaintBuffer
      {
         add { this.paintBuffer += value; }

         remove { this.paintBuffer -= value; }
      }

      /// <summary>
      /// Occurs when the selected layer has been changed.
      /// </summary>
      public event EventHandler SelectedLayerChanged
      {
         add { this.selectedLayerChanged += value; }

         remove { this.selectedLayerChanged -= value; }
      }

      /// <summary>
      /// Occurs when the currently selected objects have changed.
      /// </summary>
      public event EventHandler SelectedObjectsChanged
      {
         add { this.selectedObjectsChanged += value; }

         remove { this.selectedObjectsChanged -= value; }
      }

      #endregion

      #region Constructors

      /// <summary>
      /// Creates a new instance of the <see cref="ProgramControlBase"/> class.
      /// </summary>
      public ProgramControlBase()
         : base(new ControlEx())
      {
      }

      #endregion

      #region Methods

      /// <summary>
      /// Raises the <see cref="ClientSizeChanged"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnClientSizeChanged(EventArgs e)
      {
         // Raisers check for null because an event with no handlers holds a null delegate; a
         // handler that throws stops the later ones.
         if (this.clientSizeChanged != null)
         {
            this.clientSizeChanged(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="CursorChanged"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnCursorChanged(EventArgs e)
      {
         if (this.cursorChanged != null)
         {
            this.cursorChanged(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="DisplayedImageChanged"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnDisplayedImageChanged(EventArgs e)
      {
         if (this.displayedImageChanged != null)
         {
            this.displayedImageChanged(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="ExitRequested"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnExitRequested(EventArgs e)
      {
         if (this.exitRequested != null)
         {
            this.exitRequested(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="GotFocus"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnGotFocus(EventArgs e)
      {
         if (this.gotFocus != null)
         {
            this.gotFocus(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="ImageFileClosed"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnImageFileClosed(EventArgs e)
      {
         if (this.imageFileClosed != null)
         {
            this.imageFileClosed(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="ImageFileClosing"/> event.
      /// </summary>
      /// <param name="e">
      /// A <see cref="CancelEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnImageFileClosing(CancelEventArgs e)
      {
         if (this.imageFileClosing != null)
         {
            this.imageFileClosing(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="ImageFileOpened"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnImageFileOpened(EventArgs e)
      {
         if (this.imageFileOpened != null)
         {
            this.imageFileOpened(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="ItemClicked"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ItemClickedEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnItemClicked(ItemClickedEventArgs e)
      {
         if (this.itemClicked != null)
         {
            this.itemClicked(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="KeyDown"/> event.
      /// </summary>
      /// <param name="e">
      /// A <see cref="KeyEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnKeyDown(KeyEventArgs e)
      {
         // Handlers run before the derived class acts, so a handler that sets Handled can stop
         // Ctrl+A selection.
         if (this.keyDown != null)
         {
            this.keyDown(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="KeyPress"/> event.
      /// </summary>
      /// <param name="e">
      /// A <see cref="KeyPressEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnKeyPress(KeyPressEventArgs e)
      {
         if (this.keyPress != null)
         {
            this.keyPress(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="KeyUp"/> event.
      /// </summary>
      /// <param name="e">
      /// A <see cref="KeyEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnKeyUp(KeyEventArgs e)
      {
         if (this.keyUp != null)
         {
            this.keyUp(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="LostFocus"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnLostFocus(EventArgs e)
      {
         if (this.lostFocus != null)
         {
            this.lostFocus(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseClick"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseClick(ImageBoxMouseEventArgs e)
      {
         if (this.mouseClick != null)
         {
            this.mouseClick(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseDoubleClick"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseDoubleClick(ImageBoxMouseEventArgs e)
      {
         if (this.mouseDoubleClick != null)
         {
            this.mouseDoubleClick(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseDown"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseDown(ImageBoxMouseEventArgs e)
      {
         // Handlers may set SuppressHitTest, zoom and pan flags; the image box reads them after
         // this call returns.
         if (this.mouseDown != null)
         {
            this.mouseDown(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseEnter"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseEnter(EventArgs e)
      {
         if (this.mouseEnter != null)
         {
            this.mouseEnter(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseEnterObject"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageObjectEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseEnterObject(ImageObjectEventArgs e)
      {
         if (this.mouseEnterObject != null)
         {
            this.mouseEnterObject(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseLeave"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseLeave(EventArgs e)
      {
         if (this.mouseLeave != null)
         {
            this.mouseLeave(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseLeaveObject"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageObjectEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseLeaveObject(ImageObjectEventArgs e)
      {
         if (this.mouseLeaveObject != null)
         {
            this.mouseLeaveObject(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseMove"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseMove(ImageBoxMouseEventArgs e)
      {
         if (this.mouseMove != null)
         {
            this.mouseMove(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseUp"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseUp(ImageBoxMouseEventArgs e)
      {
         if (this.mouseUp != null)
         {
            this.mouseUp(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="MouseWheel"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="ImageBoxMouseEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnMouseWheel(ImageBoxMouseEventArgs e)
      {
         if (this.mouseWheel != null)
         {
            this.mouseWheel(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="Paint"/> event.
      /// </summary>
      /// <param name="e">
      /// A <see cref="PaintEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnPaint(PaintEventArgs e)
      {
         if (this.paint != null)
         {
            this.paint(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="PaintBuffer"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="PaintEventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnPaintBuffer(PaintEventArgs e)
      {
         // Called while the buffer is built, after objects are drawn; the graphics is disposed
         // once handlers return, so they must not keep it.
         if (this.paintBuffer != null)
         {
            this.paintBuffer(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="SelectedLayerChanged"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnSelectedLayerChanged(EventArgs e)
      {
         if (this.selectedLayerChanged != null)
         {
            this.selectedLayerChanged(this, e);
         }
      }

      /// <summary>
      /// Raises the <see cref="SelectedObjectsChanged"/> event.
      /// </summary>
      /// <param name="e">
      /// An <see cref="EventArgs"/> that contains the event data.
      /// </param>
      protected virtual void OnSelectedObjectsChanged(EventArgs e)
      {
         if (this.selectedObjectsChanged != null)
         {
            // Raised before the buffer is redrawn, so the displayed highlight may still show the
            // old selection.
            this.selectedObjectsChanged(this, e);
         }
      }

      #endregion
   }
}
