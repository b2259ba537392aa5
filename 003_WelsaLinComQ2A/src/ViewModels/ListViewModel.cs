/*
 * Holds the display state of one document row: its item, descriptive text fields, and flags for
 * selection, incomplete and submitted status. The constructor sets platform-specific icon paths
 * once. Two computed properties turn the flags into image paths. The flag setters announce those
 * computed properties by name, so bound images refresh when a flag changes.
 */
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.QUAVITO.Mvvm;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    public class ListViewModel : BindableBase
    {
        private TextDocItem myItem;
        private string documentType;
        private string documentName;
        private string documentSize;
        private string documentIndex;
        private string lastSaved;
        private bool isSelected;
        private bool isIncomplete;
        private bool isSubmitted;
        /// <summary>
        /// These icon paths are set once in the constructor and read only by the two image
        /// properties.
        /// </summary>
        private readonly string imageSourceSelected;
        private readonly string imageSourceUnselected;
        private readonly string imageSourceSubmitted;
        private readonly string imageSourceIncomplete;

        public ListViewModel()
        {
            // UWP loads the icons from the Assets/Icons folder, while every other platform gets
            // bare file names.
            if (Device.RuntimePlatform == "UWP")
            {
                this.imageSourceSelected = "Assets/Icons/selected.png";
                this.imageSourceUnselected = "Assets/Icons/unselected.png";
                this.imageSourceSubmitted = "Assets/Icons/check.png";
                this.imageSourceIncomplete = "Assets/Icons/warning.png";
            }
            else
            {
                this.imageSourceSelected = "selected.png";
                this.imageSourceUnselected = "unselected.png";
                this.imageSourceSubmitted = "check.png";
                this.imageSourceIncomplete = "warning.png";
            }
        }


        public TextDocItem MyItem
        {
            get => myItem;
            set => Set(ref myItem, value);
        }
        public string DocumentType
        {
            get => this.documentType;
            set => Set(ref this.documentType, value);
        }

        public string DocumentName
        {
            get => this.documentName;
            set => Set(ref this.documentName, value);
        }

        public string DocumentSize
        {
            get => this.documentSize;
            set => Set(ref this.documentSize, value);
        }

        public string DocumentIndex
        {
            get => this.documentIndex;
            set => Set(ref this.documentIndex, value);
        }

        public string LastSaved
        {
            get => this.lastSaved;
            set => Set(ref this.lastSaved, value);
        }

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                // ItemSelectionImage has no setter of its own, so it is announced here by name for
                // a bound image to pick up the new selection state.
                this.Set(ref this.isSelected, value);
                this.RaisePropertyChanged("IsSelected");
                this.RaisePropertyChanged("ItemSelectionImage");
            }
        }

        public bool IsIncomplete
        {
            get => this.isIncomplete;
            set
            {
                // Both status flags announce ItemStatusImage, because either one can change which
                // icon it returns.
                Set(ref this.isIncomplete, value);
                this.RaisePropertyChanged("ItemStatusImage");
            }
        }

        public bool IsSubmitted
        {
            get => this.isSubmitted;
            set
            {
                Set(ref this.isSubmitted, value);
                this.RaisePropertyChanged("ItemStatusImage");
            }
        }

        public Color TextColor => Color.Black;

        public string ItemSelectionImage =>
            this.IsSelected ? this.imageSourceSelected : this.imageSourceUnselected;

        /// <summary>
        /// Incomplete wins over submitted, so with both flags true the warning icon is returned.
        /// With both false, the result is an empty string instead of a path.
        /// </summary>
        public string ItemStatusImage => this.IsIncomplete ? this.imageSourceIncomplete :
            this.IsSubmitted ? this.imageSourceSubmitted : string.Empty;
    }
}
