/*
 * Plain holder for one lexicon entry with English and Oromo text; it carries no SQLite mapping
 * attributes.
 */
namespace WelsaLin.Com.QUAVITO.Models
{
    public class LexiconItem
    {
        public string EnglishWord { set; get; }

        public string OromoWord { set; get; }

        public string LexiconInfo { set; get; }

        public string Category { set; get; }

        public string Remarks { set; get; }
    }
}
