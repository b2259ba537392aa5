using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SQLite;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Utilities
{
    /// <summary>
    /// The saved documents, kept in a local SQLite database on the device. The "default" document
    /// is the one the main page loads and saves; AppSettings.CurrentBackupId holds its id.
    /// </summary>
    public class TextDoc
    {
        /// <summary>
        /// At most this many documents, so there is room left to type.
        /// </summary>
        public const int MaxDocuments = 10;

        private const string DefaultType = "default";
        private const string PlainType = "document";

        public static string DatabaseName { get; } = "Q2A.docs.db";
        public static string DatabaseFolder { get; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        private static TextDoc current;

        public static TextDoc Current => current ?? (current = new TextDoc());

        private readonly SQLiteConnection conn;

        private TextDoc()
        {
            Directory.CreateDirectory(DatabaseFolder);
            conn = new SQLiteConnection(Path.Combine(DatabaseFolder, DatabaseName));

            // A new database starts with one default document, so typed text can be saved at once.
            if (conn.CreateTable<TextDocItem>() == CreateTableResult.Created)
            {
                var item = NewItem();
                item.DocumentType = DefaultType;
                conn.Insert(item);
                AppSettings.CurrentBackupId = item.Id.ToString();
            }
        }

        /// <summary>
        /// Text of the default document, or empty when there is none.
        /// </summary>
        public Task<string> Get()
        {
            lock (conn)
            {
                return Task.FromResult(GetDefault()?.DocumentText ?? string.Empty);
            }
        }

        /// <summary>
        /// Stores the text in the default document. Returns -2 when there is no default document,
        /// -1 when the text was empty (the document is cleared), else the document's id.
        /// </summary>
        public Task<int> Save(string text)
        {
            lock (conn)
            {
                var item = GetDefault();
                if (item == null)
                {
                    return Task.FromResult(-2);
                }

                item.DocumentText = text ?? string.Empty;
                item.DocumentSize = Encoding.UTF8.GetByteCount(item.DocumentText);
                item.LastSaved = DateTime.Now;
                conn.Update(item);

                return Task.FromResult(item.DocumentText.Length == 0 ? -1 : item.Id);
            }
        }

        public List<TextDocItem> GetList()
        {
            lock (conn)
            {
                return conn.Table<TextDocItem>().OrderBy(i => i.Id).ToList();
            }
        }

        /// <summary>
        /// Bytes below 1 KB, else kilobytes to one decimal place, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public string GetDocSize(long size)
        {
            return size < 1024 ? $"{size} B" : $"{size / 1024.0:0.0} KB";
        }

        /// <summary>
        /// Makes the item the default document; the one before it becomes a plain document.
        /// </summary>
        public Task MakeDefault(TextDocItem item)
        {
            lock (conn)
            {
                conn.RunInTransaction(() =>
                {
                    conn.Execute("UPDATE TextDocItem SET DocumentType = ? WHERE DocumentType = ?", PlainType, DefaultType);
                    conn.Execute("UPDATE TextDocItem SET DocumentType = ? WHERE Id = ?", DefaultType, item.Id);
                });
                item.DocumentType = DefaultType;
                AppSettings.CurrentBackupId = item.Id.ToString();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Null adds a new empty document (refused with a message at MaxDocuments); a list deletes
        /// those documents. Deleting the default document leaves none until another is made default.
        /// </summary>
        public async Task AddOrDelete(List<TextDocItem> items)
        {
            var isFull = false;

            lock (conn)
            {
                if (items == null)
                {
                    isFull = conn.Table<TextDocItem>().Count() >= MaxDocuments;
                    if (!isFull)
                    {
                        conn.Insert(NewItem());
                    }
                }
                else
                {
                    foreach (var item in items)
                    {
                        conn.Delete<TextDocItem>(item.Id);
                    }

                    if (GetDefault() == null)
                    {
                        AppSettings.CurrentBackupId = string.Empty;
                    }
                }
            }

            if (isFull && Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.YouCanSaveUpTo10Docs, AppStrings.OK);
            }
        }

        /// <summary>
        /// Renames the document; its text is left as stored.
        /// </summary>
        public Task UpdateList(TextDocItem item, string newName)
        {
            lock (conn)
            {
                conn.Execute("UPDATE TextDocItem SET DocumentName = ? WHERE Id = ?", newName, item.Id);
                item.DocumentName = newName;
            }

            return Task.CompletedTask;
        }

        private TextDocItem GetDefault()
        {
            return conn.Table<TextDocItem>().Where(i => i.DocumentType == DefaultType).FirstOrDefault();
        }

        private static TextDocItem NewItem()
        {
            return new TextDocItem
            {
                DocumentName = AppStrings.NewItem,
                DocumentType = PlainType,
                LastSaved = DateTime.Now
            };
        }
    }
}
