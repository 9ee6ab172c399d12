using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Defines a textbox that allows the ability to handle .h-file dragging
    /// onto it.
    /// </summary>
    public class HeaderFileTextBox : TextBox {
        /// <summary>
        /// Defines the routed-event offered from this control.
        /// </summary>
        public static RoutedEvent HeaderFilesDroppedEvent =
            EventManager.RegisterRoutedEvent("HeaderFilesDropped", RoutingStrategy.Bubble,
                                             typeof(FilesDroppedHandler), typeof(HeaderFileTextBox));

        /// <summary>
        /// Initializes a new instance of the HeaderFileTextBox control.
        /// </summary>
        public HeaderFileTextBox() {
            // Drop events only reach this control when AllowDrop is set, so the drag overrides
            // below depend on it.
            AllowDrop = true;
        }

        /// <summary>
        /// Signalled when files are dropped onto the control.
        /// </summary>
        public event FilesDroppedHandler HeaderFilesDropped {
            // The CLR event is a wrapper over the routed event, so handlers attached in XAML or
            // via AddHandler are the same list.
            add { AddHandler(HeaderFilesDroppedEvent, value); }
            remove { RemoveHandler(HeaderFilesDroppedEvent, value); }
        }

        protected override void OnDragEnter(DragEventArgs e) {
            // File drags are judged here by extension; any other data goes to the normal TextBox
            // drag handling.
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                DragHelper.HandleDragEnter(e, ".h");
            }
            else {
                base.OnDragEnter(e);
            }
        }

        protected override void OnDragOver(DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // Drag-over repeats the enter check, because WPF resets the effects on every move
                // and the cursor would fall back otherwise.
                DragHelper.HandleDragEnter(e, ".h");
            }
            else {
                base.OnDragOver(e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e) {
            // File drags are swallowed on leave so the base text box does not react to a drag it
            // never took.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) {
                base.OnDragLeave(e);
            }
        }

        protected override void OnDrop(DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // Only .h files pass the filter; the array can be empty, or null if no file list
                // came with the drop.
                string[] files = DragHelper.GetDroppedFiles(e, ".h");
                RaiseEvent(new FilesDroppedEventArgs(files, HeaderFilesDroppedEvent, this));
                // Marking the drop handled keeps the base TextBox from pasting the dropped paths
                // as text.
                e.Handled = true;
            }
            else {
                base.OnDrop(e);
            }
        }
    }
}
