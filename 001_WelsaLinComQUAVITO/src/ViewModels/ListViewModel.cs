using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// One row of the drafts list (SendDelListviewPage): the item, its display texts and its
    /// selection and status images.
    /// </summary>
    public class ListViewModel : CheckBoxSelection
    {
        private bool isMultiSelectMode;
        private bool isIncomplete;
        private bool isSubmitted;

        public PropItem MyItem { get; set; }
        public string SequenceNumber { get; set; }
        public string ProposalEntry { get; set; }
        public string EntryType { get; set; }

        public bool IsMultiSelectMode
        {
            get => isMultiSelectMode;
            set => Set(ref isMultiSelectMode, value);
        }

        public bool IsIncomplete
        {
            get => isIncomplete;
            set
            {
                if (Set(ref isIncomplete, value))
                {
                    RaisePropertyChanged(nameof(ItemStatusImage));
                }
            }
        }

        public bool IsSubmitted
        {
            get => isSubmitted;
            set
            {
                if (Set(ref isSubmitted, value))
                {
                    RaisePropertyChanged(nameof(ItemStatusImage));
                }
            }
        }

        /// <summary>
        /// Incomplete wins over submitted; an item that is neither shows no status image.
        /// </summary>
        public string ItemStatusImage => IsIncomplete ? Icon("warning") : IsSubmitted ? Icon("check") : string.Empty;
    }
}
