/*
 * Holds the bindable state of a tip panel: header text, a tip id, whether the panel is visible,
 * and the text and arrow of a next-tip link.
 */
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.Q2A.Settings;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    /// <summary>
    /// Each property only stores its value through Set. Nothing here picks or advances tips, so
    /// callers must fill every field.
    /// </summary>
    public class TipMessageViewModel : BindableBase
    {
        private string headerMessageLabel;
        private string tipMessageId;
        private bool isMessagePanelVisible;
        private string nextTipHyperlinkText;
        private string nextTipHyperlinkArrow;

        public string HeaderMessageLabel { get => this.headerMessageLabel;
            set => Set(ref this.headerMessageLabel, value); }

        public string TipMessageId { get => this.tipMessageId;
            set => Set(ref this.tipMessageId, value); }

        public bool IsMessagePanelVisible { get => this.isMessagePanelVisible;
            set => Set(ref this.isMessagePanelVisible, value); }

        public string NextTipHyperlinkText { get => this.nextTipHyperlinkText;
            set => Set(ref this.nextTipHyperlinkText, value); }

        public string NextTipHyperlinkArrow { get => this.nextTipHyperlinkArrow;
            set => Set(ref this.nextTipHyperlinkArrow, value); }
    }
}
