using WelsaLin.Com.QUAVITO.Mvvm;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// A selectable row or check box: ItemSelectionImage follows IsSelected, so a bound image
    /// changes with it.
    /// </summary>
    public class CheckBoxSelection : BindableBase
    {
        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (Set(ref isSelected, value))
                {
                    RaisePropertyChanged(nameof(ItemSelectionImage));
                }
            }
        }

        public string ItemSelectionImage => Icon(IsSelected ? "selected" : "unselected");

        /// <summary>
        /// UWP takes its icons from Assets/Icons; the other platforms by the bare resource name.
        /// </summary>
        protected static string Icon(string name) => Device.RuntimePlatform == "UWP" ? $"Assets/Icons/{name}.png" : name;
    }
}
