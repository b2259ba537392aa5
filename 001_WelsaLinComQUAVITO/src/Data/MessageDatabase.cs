/*
 * Serves the Message table through one static instance whose constructor creates the table before
 * any query runs. Reads use the shared Database.Conn connection, and every list query drops rows
 * whose IsDeleted flag is set, while DeleteItemAsync removes the row outright. LogMessage builds a
 * new Message stamped with the current UTC time and a fresh GUID, then stores it through
 * SaveItemAsync, so it returns the same new id, 0 or -1 that a save does.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks; // Async and await
using SQLite; // local database + asynchronous connection pooling

using WelsaLin.Com.QUAVITO.Models;
using System.Linq;

namespace WelsaLin.Com.QUAVITO.Data
{
  public class MessageDatabase : DatabaseQueryBase<Message, long>
  {
    // static reference to the singleton
    public static MessageDatabase Instance { get; private set; } = new MessageDatabase();

    /// <summary>
    /// The constructor is private, so Instance is the only object; Wait blocks until the table
    /// exists, so the queries below can rely on it.
    /// </summary>
    MessageDatabase ()
    {
      // Create local database
      Database.Conn.CreateTableAsync<Message>().Wait();
    }

    // viewing all elements from the static singleton
    public override Task<List<Message>> GetAllItemsAsync ()
    {
      return Database.Conn.Table<Message> ().Where(i => i.IsDeleted == false).ToListAsync ();
    }

    public override Task<Message> GetItemByIdAsync ( int id )
    {
      // Unlike the list queries, this lookup has no IsDeleted filter, and it yields null when no
      // row has that DbId.
      return Database.Conn.Table<Message>().Where(i => i.DbId == id).FirstOrDefaultAsync();
    }

    public override Task<List<Message>> GetItemByEmailAsync ( string name )
    {
      return Database.Conn.Table<Message>().Where(i => i.UserEmail == name && i.IsDeleted == false).ToListAsync();
    }

    public override Task<List<Message>> GetItemByTitleAsync(string name)
    {
      return Database.Conn.Table<Message>().Where(i => i.MessageTitle == name && i.IsDeleted == false).ToListAsync();
    }

    public override Task<List<Message>> GetItemByTypeAsync ( string type )
    {
      return Database.Conn.Table<Message>().Where(i => i.MessageCategory == type && i.IsDeleted == false).ToListAsync();
    }

    public override async Task<int> SaveItemAsync ( Message item )
    {
      try
      {
        // A DbId of 0 marks a message not yet stored, so it is inserted; any other value updates
        // the existing row.
        if ( item.DbId == 0 )
        {
          int nrows = await Database.Conn.InsertAsync(item);

          if ( nrows == 1 )
          {
            // Replaces the row count with the key just assigned: one inserted row that got key 17
            // returns 17, while a count other than 1 is returned unchanged.
            nrows = (int)await Database.Conn.ExecuteScalarAsync<long>("SELECT last_insert_rowid()");
          }
          return nrows;
        }
        else
        {
          await Database.Conn.UpdateAsync(item);
          // The DbId is returned whatever UpdateAsync reports, even when no row matched.
          return item.DbId;
        }
      }
      catch (Exception ex)
      {
        // Constraint failures become 0 and every other exception becomes -1, so a caller can tell
        // a rejected row from a failed call.
        if ((ex is SQLiteException) &&
          (((SQLiteException)ex).Result == SQLite3.Result.Constraint))
        {
          return 0;
        }
        return -1;
      }
    }

    public override Task<int> UpdateItemAsync ( Message item )
    {
      return Database.Conn.UpdateAsync ( item );
    }

    public override Task<int> DeleteItemAsync ( Message item )
    {
      return Database.Conn.DeleteAsync(item);
    }

    public async Task<int> LogMessage(string title, string message, string msgParams, MessageType msgType)
    {
      // The two-digit year leads the SortingDateTime string, so ordering the strings follows time
      // order within a century.
      Message msgItem = new Message()
      {
        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
        MessageType = (int)msgType,
        MessageTitle = title,
        MessageText = message,
        MessageParams = msgParams,
        MessageGuid = Guid.NewGuid().ToString(),        // unique id
        SubmittedAt = DateTime.UtcNow                   // Submitted timing
      };
      return await SaveItemAsync ( msgItem );
    }
  }
}
