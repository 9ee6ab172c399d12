/*
 * Tracks an unsaved-changes flag that can be set or cleared, with a change event.
 */
using System;

namespace JaldeBex.Wpf.General
{
  public interface IDirtyable
  {
    bool IsDirty { get; }
    void ClearDirty();
    void SetDirty();
    event EventHandler<EventArgs> DirtyChanged;
  }
}
