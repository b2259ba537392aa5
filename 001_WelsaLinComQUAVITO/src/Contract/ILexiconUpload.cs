/*
 * Contract that asynchronously supplies a list of LexiconItem models to callers.
 */
using WelsaLin.Com.QUAVITO.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface ILexiconUpload
    {
        Task<List<LexiconItem>> GetLexiconList();
    }
}
