/*
 * Serves PropItem rows through one static instance whose constructor creates the table before
 * first use. The ordinary list queries keep only non-deleted rows whose DataFlags equals
 * DataIs.Default, which keeps flagged rows such as demo entries out of them. GetAllItemsAsync
 * widens this for admins, and GetDemoItemsAsync lists the Demo-flagged rows. Saves insert when
 * DbId is 0 and update otherwise, and AddDemo uses that path to seed two sample proposals.
 */
using WelsaLin.Com.QUAVITO.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite; // local database + asynchronous connection pooling
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Strings;

namespace WelsaLin.Com.QUAVITO.Data
{
  public class MyItemDatabase : DatabaseQueryBase<PropItem, long>
  {
    // static reference to the singleton
    public static MyItemDatabase Instance { get; private set; } = new MyItemDatabase();

    /// <summary>
    /// Wait blocks the static initializer until the table exists; PropItemDatabase's constructor
    /// also creates this table, and whichever runs first makes it.
    /// </summary>
    MyItemDatabase()
    {
      // Create local database
      Database.Conn.CreateTableAsync<PropItem>().Wait();
    }

    // viewing all elements from the static singleton
    public override Task<List<PropItem>> GetAllItemsAsync()
    {
      // Admins also see rows with flags other than Demo, such as Synced and Message. Deleted rows
      // are returned too: message drafts are saved as deleted, so only this listing shows them.
      if (AppSettings.IsAdminModeEnabled)
      {
        // Casting DataFlags to DataIs and masking with Demo tests only the Demo bit, so every
        // other flag combination passes and IsDeleted is not checked.
        return Database.Conn.Table<PropItem>()
          .Where(i => (((DataIs)i.DataFlags) & DataIs.Demo) == DataIs.Default).ToListAsync();
      }

      // Ordinary users see only rows with no flag bits set that are not deleted.
      return Database.Conn.Table<PropItem>()
        .Where(i => i.DataFlags == (int)DataIs.Default && !i.IsDeleted).ToListAsync();
    }

    public override Task<PropItem> GetItemByIdAsync(int id)
    {
      // There is no flag or IsDeleted filter here, so demo, flagged and deleted rows can all be
      // reached by id; the result is null when the id is absent.
      return Database.Conn.Table<PropItem>().Where(i => i.DbId == id).FirstOrDefaultAsync();
    }

    public override Task<List<PropItem>> GetItemByEmailAsync(string name)
    {
      return Database.Conn.Table<PropItem>()
        .Where(i => i.Email == name && i.DataFlags == (int)DataIs.Default && !i.IsDeleted).ToListAsync();
    }

    public override Task<List<PropItem>> GetItemByTitleAsync(string name)
    {
      return Database.Conn.Table<PropItem>()
        .Where(i => i.ProposalTitle == name && i.DataFlags == (int)DataIs.Default && !i.IsDeleted ).ToListAsync();
    }

    public override Task<List<PropItem>> GetItemByTypeAsync(string type)
    {
      return Database.Conn.Table<PropItem>()
        .Where(i => i.ProposalType == type && i.DataFlags == (int)DataIs.Default && !i.IsDeleted).ToListAsync();
    }

    public Task<List<PropItem>> GetItemsSubmittedAsync(bool isSubmitted)
    {
      // The two branches differ only in the IsSubmitted value they match, and both also require
      // DataFlags equal to DataIs.Default and IsDeleted false.
      if (isSubmitted == false)
      {
        return Database.Conn.Table<PropItem>().Where(i => 
        (i.IsSubmitted == false && i.DataFlags == (int)DataIs.Default && i.IsDeleted == false)).ToListAsync();
      }

      return Database.Conn.Table<PropItem>().Where(i => (((i.IsSubmitted == true && i.DataFlags == (int)DataIs.Default && i.IsDeleted == false)))).ToListAsync();
    }
    public Task<List<PropItem>> GetDemoItemsAsync()
    {
      // A row counts as demo when its Demo bit is set, even if other bits are set too; deleted
      // demo rows are left out.
      return Database.Conn.Table<PropItem>()
        .Where(i => ( ( ( ( (DataIs)i.DataFlags ) & DataIs.Demo ) > DataIs.Default ) && !i.IsDeleted )).ToListAsync();
    }

    public override async Task<int> SaveItemAsync(PropItem item)
    {
      try
      {
        // DbId 0 means the item is new, so it is inserted; otherwise the row is updated and its
        // existing DbId is returned.
        if (item.DbId == 0)
        {
          int nrows = await Database.Conn.InsertAsync(item);

          if (nrows == 1)
          {
            // One inserted row turns the count into its new key, for example 42, which AddDemo
            // treats as success because it is above 0.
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
        // Constraint failures return 0 and any other error returns -1; neither value is a valid
        // key, so callers test for a result above 0.
        if ((ex is SQLiteException) &&
          (((SQLiteException)ex).Result ==
          SQLite3.Result.Constraint))
        {
          return 0;
        }

        return -1;
      }
    }

    public override Task<int> UpdateItemAsync(PropItem item)
    {
      return Database.Conn.UpdateAsync(item);
    }

    public override Task<int> DeleteItemAsync(PropItem item)
    {
      return Database.Conn.DeleteAsync(item);
    }

    public async Task<int> AddDemo()
    {
      // count ends between 0 and 2, because only saves that return a positive id are counted.
      int    count         = 0;
      // Both rows share this one timestamp, so their UpdatedAt, SubmittedAt and SortingDateTime
      // values are identical.
      var    date          = DateTimeOffset.UtcNow;
      // Both rows store the MD5Hash form of this address in Email, not the address itself.
      string emailMd5Hash  = "demo@sample.example".MD5Hash();

      PropItem demoItem  = new()
      {
        EntryGuid        = Guid.NewGuid().ToString(),                  ProposalType     = "lexicon",
        ProposalTitle    = "decimal",                                  ProposalEntry = "decimal",
        ProposedSolution = "kurnee",                                   ProposalRemarks = AppStrings.DemoLexiconRemarks,
        Email            = emailMd5Hash,                               DataFlags       = (int)DataIs.Demo,
        UpdatedAt        = date,                                       SubmittedAt     = date,
        SortingDateTime  = date.ToString("yy-MM-dd HH:mm:ss.fff")
      };
      // Each call inserts new rows with new GUIDs, because DbId is 0 and PropItem declares no
      // unique column besides its key; calling AddDemo twice leaves four demo rows.
      if (await SaveItemAsync(demoItem) > 0)
        count++;

      demoItem           = new()
      {
        EntryGuid        = Guid.NewGuid().ToString(),                  ProposalType     = "grammar",
        ProposalTitle    = AppStrings.DemoGrammarEntry.ToLower(),      ProposalEntry    = AppStrings.DemoGrammarEntry,
        ProposedSolution = AppStrings.DemoGrammarSuggestion,           ProposalRemarks = AppStrings.DemoGrammarRemark,
        Email            = emailMd5Hash,                               DataFlags       = (int)DataIs.Demo,
        UpdatedAt        = date,                                       SubmittedAt     = date,
        SortingDateTime  = date.ToString("yy-MM-dd HH:mm:ss.fff")
      };
      if (await SaveItemAsync(demoItem) > 0)
        count++;

      return count;
    }

}
}
