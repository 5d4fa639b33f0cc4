// Stand-in for ZenriVel.UI's view model base.
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenriVel.UI;

public abstract class ViewModelBase : ObservableObject
{
    /// <summary>releases what the view model holds; overrides call the base</summary>
    public virtual void Cleanup()
    {
    }
}
