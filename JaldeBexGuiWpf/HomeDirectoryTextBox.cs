using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Defines a textbox that allows the ability to handle folder dragging
    /// onto it.
    /// </summary>
    public class HomeDirectoryTextBox : TextBox {
        /// <summary>
        /// Defines the routed-event offered from this control.
        /// </summary>
        public static RoutedEvent FoldersDroppedEvent =
            EventManager.RegisterRoutedEvent("FolderDropped", RoutingStrategy.Bubble,
                                             typeof(FilesDroppedHandler), typeof(HeaderFileTextBox));

        /// <summary>
        /// Initializes a new instance of the HomeDirectoryTextBox control.
        /// </summary>
        public HomeDirectoryTextBox() {
            // Drop events only reach this control when AllowDrop is set.
            AllowDrop = true;
        }

        /// <summary>
        /// Signalled when folders are dropped onto the control.
        /// </summary>
        public event FilesDroppedHandler FolderDropped {
            add { AddHandler(FoldersDroppedEvent, value); }
            remove { RemoveHandler(FoldersDroppedEvent, value); }
        }

        protected override void OnDragEnter(DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // An empty extension keeps only paths with no extension; folders usually have
                // none.
                DragHelper.HandleDragEnter(e, string.Empty);
            }
            else {
                base.OnDragEnter(e);
            }
        }

        protected override void OnDragOver(DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // Drag-over repeats the same check as drag-enter so the drop effect stays set
                // while the pointer moves.
                DragHelper.HandleDragEnter(e, string.Empty);
            }
            else {
                base.OnDragOver(e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e) {
            // File drags are swallowed on leave so the base text box does not react to them.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) {
                base.OnDragLeave(e);
            }
        }

        protected override void OnDrop(DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // The result can be empty, or null when there is no file list; handlers receive it
                // as it is.
                var folders = DragHelper.GetDroppedFiles(e, string.Empty);
                RaiseEvent(new FilesDroppedEventArgs(folders, FoldersDroppedEvent, this));
                // Marking the drop handled keeps the base TextBox from inserting the dropped paths
                // as text.
                e.Handled = true;
            }
            else {
                base.OnDrop(e);
            }
        }
    }
}
