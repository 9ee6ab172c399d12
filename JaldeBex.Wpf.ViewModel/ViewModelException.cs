/*
 * Exception type that the main window catches around project save and load, showing its message in
 * a warning box.
 */
using System;

using JaldeBex.Wpf.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class ViewModelException : ApplicationException
    {
        public ViewModelException() : base() { }

        public ViewModelException(String message) : base(message) { }

        public ViewModelException(String message, Exception inner) : base(message, inner) { }
    }
}
