/*
 * Base for view models that notify bindings through PropertyChanged; FireAllPropertiesChanged
 * hands off to the subclass.
 */
using System.ComponentModel;

namespace JaldeBex.Wpf.General
{
  public abstract class ViewModelBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
      // Copying the handler first stops an unsubscribe between the null check and the call from
      // causing a null call.
      var changed = PropertyChanged;
      if (changed != null)
      {
        changed(this, new PropertyChangedEventArgs(name));
      }
    }

    protected abstract void OnFireAllPropertiesChanged();

    public void FireAllPropertiesChanged()
    {
      OnFireAllPropertiesChanged();
    }
  }
}
