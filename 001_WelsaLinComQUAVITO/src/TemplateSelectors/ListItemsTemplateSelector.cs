/*
 * Chooses a list row template from the proposal type of a PropItem, with separate question and
 * reply layouts and a fallback.
 */
using WelsaLin.Com.QUAVITO.Models;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.TemplateSelectors
{
    public class ListItemsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate QuestionTemplate { get; set; }

        public DataTemplate ReplyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not PropItem, including null, fall through to DefaultTemplate.
            var entry = item as PropItem;

            if (entry != null)
            {
                 // Matching is exact and case-sensitive, so "Question" or any other type value
                 // gets DefaultTemplate.
                 if (entry.ProposalType == "question")
                    return QuestionTemplate;
                else if (entry.ProposalType == "comment" || entry.ProposalType == "reply")
                    return ReplyTemplate;
            }
            return DefaultTemplate;
        }
    }
}
