/*
 * Serves the PropItem table through its own static instance. Its reads keep non-deleted rows whose
 * DataFlags equals DataIs.Default, and it adds a Synced-flag listing and two owner lookups. The
 * nickname and email lookups take the first matching row whatever its flags or deletion state.
 * Saves insert when DbId is 0 and return the new key, the existing DbId, 0 for a constraint
 * failure or -1 for any other error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite; // local database + asynchronous connection pooling

using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.Data
{
  /// <summary>
  /// A second singleton over the same PropItem table as MyItemDatabase, with flag checks written as
  /// plain DataIs.Default comparisons.
  /// </summary>
  public class PropItemDatabase : DatabaseQueryBase<PropItem, long>
  {
    // static reference to the singleton
    public static PropItemDatabase Instance { get; private set; } = new PropItemDatabase();

    PropItemDatabase ()
    {
      // Blocks until the table exists; the static Instance initializer runs this before the first
      // query.
      Database.Conn.CreateTableAsync<PropItem>().Wait();
    }

    // viewing all elements from the static singleton
    public override Task<List<PropItem>> GetAllItemsAsync ()
    {
      return Database.Conn.Table<PropItem>().Where(i => i.DataFlags == (int)DataIs.Default && i.IsDeleted == false).ToListAsync ();
    }

    public override Task<PropItem> GetItemByIdAsync ( int id )
    {
      return Database.Conn.Table<PropItem>().Where(i => i.DbId == id).FirstOrDefaultAsync();
    }

    public override Task<List<PropItem>> GetItemByEmailAsync ( string name )
    {
      return Database.Conn.Table<PropItem>().Where(i => i.Email == name && i.DataFlags == (int)DataIs.Default && i.IsDeleted == false).ToListAsync();
    }
    public override Task<List<PropItem>> GetItemByTitleAsync ( string name )
    {
      return Database.Conn.Table<PropItem>().Where(i => i.ProposalTitle == name && i.DataFlags == (int)DataIs.Default && i.IsDeleted == false).ToListAsync();
    }
    public override Task<List<PropItem>> GetItemByTypeAsync ( string type )
    {
      return Database.Conn.Table<PropItem>().Where(i => i.ProposalType == type && i.DataFlags == (int)DataIs.Default && i.IsDeleted == false).ToListAsync();
    }
    public Task<List<PropItem>> GetItemsSyncedAsync ()
    {
      // Keeps rows with the Synced bit set, whatever other bits they carry, and drops deleted
      // ones.
      return Database.Conn.Table<PropItem>().Where(i => ((((DataIs)i.DataFlags) & DataIs.Synced) > DataIs.Default ) && i.IsDeleted == false).ToListAsync();
    }
    public async Task<(string,int)> IsNickNameExistsAsync (string nickName)
    {
      // Both sides are lowercased, so nicknames that differ only in case match; the first such row
      // is taken regardless of DataFlags or IsDeleted.
      var owner = await Database.Conn.Table<PropItem>().Where(i => i.NickName.ToLower() == nickName.ToLower() ).FirstOrDefaultAsync();
      // (null, 0) means no owner was found; otherwise the caller gets the owner's Email and
      // DataFlags.
      if (owner == null)
        return (null, 0);
      else
        return (owner.Email, owner.DataFlags);
    }
    public async Task<string> GetNickNameByEmailAsync(string emailHash)
    {
      var owner = await Database.Conn.Table<PropItem>().Where(i => i.Email == emailHash).FirstOrDefaultAsync();
      // Returns null both when no row has that Email and when the matched row has no NickName.
      return owner?.NickName;
    }

    public override async  Task<int> SaveItemAsync ( PropItem item )
    {
      try
      {
        if (item.DbId == 0)
        {
          int nrows = await Database.Conn.InsertAsync(item);

          if (nrows == 1)
          {
            // The count is replaced by the key just assigned, so a single insert that got key 9
            // returns 9.
            nrows = (int)await Database.Conn.ExecuteScalarAsync<long>("SELECT last_insert_rowid()");
          }
          return nrows;
        }
        else
        {
          await Database.Conn.UpdateAsync(item);
          return item.DbId;
        }
      }
      catch (Exception ex)
      {
        // Constraint failures return 0 and other exceptions return -1, so no failure can be
        // mistaken for a key.
        if ((ex is SQLiteException) &&
          (((SQLiteException)ex).Result == SQLite3.Result.Constraint))
        {
          return 0;
        }
        return -1;
      }
    }

    public override Task<int> UpdateItemAsync ( PropItem item )
    {
      return Database.Conn.UpdateAsync ( item );
    }

    public override Task<int> DeleteItemAsync ( PropItem item )
    {
      return Database.Conn.DeleteAsync(item);
    }
  }
}
