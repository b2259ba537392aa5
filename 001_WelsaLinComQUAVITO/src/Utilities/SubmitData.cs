/*
 * Provides one shared validator that resets the validation message on a proposal or a list of them
 * and returns the same objects.
 */
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using WelsaLin.Com.QUAVITO.Extensions;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    public class SubmitData
    {
        /// <summary>
        /// The private constructor leaves this static field as the only instance.
        /// </summary>
        public static SubmitData Instance = new SubmitData();
        private SubmitData()
        { }

        public async Task<PropItem> Validate(PropItem item)
        {
            item.DataValidationMessage = string.Empty;
            return item;
        }
        /// <summary>
        /// Each item's message is cleared in place; a null list throws when enumerated.
        /// </summary>
        public async Task<List<PropItem>> Validate(List<PropItem> items)
        {
            foreach (var item in items)
            {
                item.DataValidationMessage = string.Empty;
            }
            return items;
        }
    }
}
