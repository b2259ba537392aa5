using System.Collections.Generic;
using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// The lexicon entries the dictionary page lists; callers fill it before opening the page.
    /// </summary>
    public class DictPageViewModel
    {
        public static List<PropItem> DictionaryWords { get; set; } = new List<PropItem>();
    }
}
