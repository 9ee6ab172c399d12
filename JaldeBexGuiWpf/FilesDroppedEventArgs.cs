/*
 * Routed-event arguments that carry the paths of dropped files, along with a handler delegate for
 * events that use them. The array is stored and returned by reference, without a copy or null
 * check, so every handler sees the same array that the raiser passed in.
 */
using System;
using System.Windows;

namespace JaldeBexGuiWpf {

    public class FilesDroppedEventArgs : RoutedEventArgs {

        private string[] _files;
        
        public FilesDroppedEventArgs(string[] files) {
            _files = files;
        }
        
        public FilesDroppedEventArgs(string[] files, RoutedEvent routedEvent) : base(routedEvent) {
            _files = files;
        }
        
        public FilesDroppedEventArgs(string[] files, RoutedEvent routedEvent, Object source) : base(routedEvent, source) {
            _files = files;
        }
        
        public string[] Files {
            get {
                return _files;
            }
        }
        
    }

    /// <summary>
    /// Handler signature for routed events raised with FilesDroppedEventArgs, such as the folder
    /// drop on the home-directory text box.
    /// </summary>
    public delegate void FilesDroppedHandler(object sender, FilesDroppedEventArgs args);

}
