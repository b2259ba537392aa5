using WelsaLin.Com.QUAVITO.Mvvm;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// The contribution page's first binding context; the page replaces it with the PropItem it
    /// edits.
    /// </summary>
    public class ContributionsManager : BindableBase
    {
    }
}
