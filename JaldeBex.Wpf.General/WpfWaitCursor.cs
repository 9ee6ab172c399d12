/*
 * Shows the wait cursor across the application until disposal, then restores whatever override was
 * set before.
 */
using System.Windows.Input;
using System;

namespace JaldeBex.Wpf.General
{
  public class WpfWaitCursor : IDisposable
  {
    private Cursor _oldCursor;

    public WpfWaitCursor()
    {
      _oldCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;
    }

    public void Dispose()
    {
      Mouse.OverrideCursor = _oldCursor;
    }
  }
}
