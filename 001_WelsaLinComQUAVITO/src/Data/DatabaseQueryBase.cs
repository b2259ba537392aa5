/*
 * Declares the asynchronous contract each table class fills in: lookup by integer id, list lookups
 * by email, title or type, a full listing, and save, update and delete calls that each return an
 * int.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Data
{
  public abstract class DatabaseQueryBase<TItem, TKey>
  {
    public abstract Task<TItem> GetItemByIdAsync (int id);
    public abstract Task<List<TItem>> GetItemByEmailAsync (string name);
    public abstract Task<List<TItem>> GetItemByTitleAsync(string name);
    public abstract Task<List<TItem>> GetItemByTypeAsync ( string type );
    public abstract Task<List<TItem>> GetAllItemsAsync ();
    public abstract Task<int> SaveItemAsync ( TItem item );
    public abstract Task<int> UpdateItemAsync ( TItem item );
    public abstract Task<int> DeleteItemAsync ( TItem item );
  }
}
