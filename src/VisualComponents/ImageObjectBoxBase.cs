using ValvaRio.Imaging;
using ValvaRio.Imaging.Segmentation;
using ValvaRio.VisualComponents;
using System;
using System.Drawing;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace ValvaRio.CognitionMaster.VisualComponents {
  /// <summary>
  /// Defines a base class for image viewers which display images and detected image objects.
  /// </summary>
  public abstract class ImageObjectBoxBase : ImageBox {
    /// <summary>
    /// Handlers are stored in private delegate fields behind explicit add and remove accessors, so
    /// subclasses raise the events only through the protected On methods below.
    /// </summary>
    private ImageObjectEventHandler mouseEnterObject;
    private ImageObjectEventHandler mouseLeaveObject;
    private EventHandler selectedObjectsChanged;
    private EventHandler objectLayerChanged;
    private PaintEventHandler paintBuffer;

    /// <summary>
    /// The user entered an image object.
    /// </summary>
    public event ImageObjectEventHandler MouseEnterObject {
      add {
        this.mouseEnterObject += value;
      }
      remove {
        this.mouseEnterObject -= value;
      }
    }

    /// <summary>
    /// The user exited an image object.
    /// </summary>
    public event ImageObjectEventHandler MouseLeaveObject {
      add {
        this.mouseLeaveObject += value;
      }
      remove {
        this.mouseLeaveObject -= value;
      }
    }

    /// <summary>
    /// The object layer has changed.
    /// </summary>
    public event EventHandler ObjectLayerChanged {
      add {
        this.objectLayerChanged += value;
      }
      remove {
        this.objectLayerChanged -= value;
      }
    }

    /// <summary>
    /// Occurs after the client paints.
    /// </summary>
    public event PaintEventHandler PaintBuffer {
      add {
        this.paintBuffer += value;
      }
      remove {
        this.paintBuffer -= value;
      }
    }

    /// <summary>
    /// The selected image objects changed.
    /// </summary>
    public event EventHandler SelectedObjectsChanged {
      add {
        this.selectedObjectsChanged += value;
      }
      remove {
        this.selectedObjectsChanged -= value;
      }
    }

    /// <summary>
    /// Raises the MouseEnterObject event.
    /// </summary>
    protected virtual void OnMouseEnterObject(ImageObjectEventArgs e) {
      // Each raise method checks for null because invoking a delegate field that has no
      // subscribers would throw a NullReferenceException.
      if (this.mouseEnterObject != null)
        this.mouseEnterObject(this, e);
    }

    /// <summary>
    /// Raises the MouseLeaveObject event.
    /// </summary>
    protected virtual void OnMouseLeaveObject(ImageObjectEventArgs e) {
      if (this.mouseLeaveObject != null)
        this.mouseLeaveObject(this, e);
    }

    /// <summary>
    /// Raises the ObjectLayerChanged event.
    /// </summary>
    protected virtual void OnObjectLayerChanged(EventArgs e) {
      if (this.objectLayerChanged != null)
        this.objectLayerChanged(this, e);
    }

    /// <summary>
    /// Raises the PaintBuffer event.
    /// </summary>
    protected virtual void OnPaintBuffer(PaintEventArgs e) {
      // Handlers run after the client has painted, so anything they draw appears on top of the
      // image.
      if (this.paintBuffer != null)
        this.paintBuffer(this, e);
    }

    /// <summary>
    /// Raises the SelectedObjectsChanged event.
    /// </summary>
    protected virtual void OnSelectedObjectsChanged(EventArgs e) {
      if (this.selectedObjectsChanged != null)
        this.selectedObjectsChanged(this, e);
    }

    /// <summary>
    /// Initializes a new <see cref="ImageObjectBoxBase"/>.
    /// </summary>
    protected ImageObjectBoxBase() { }
  }
}
