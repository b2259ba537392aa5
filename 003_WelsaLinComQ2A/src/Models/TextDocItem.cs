using System;
using SQLite;

namespace WelsaLin.Com.Q2A.Models
{
    /// <summary>
    /// A saved document. DocumentType "default" marks the one the main page edits; the others are
    /// "document".
    /// </summary>
    public class TextDocItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string DocumentName { get; set; }

        public string DocumentType { get; set; }

        /// <summary>
        /// Size of DocumentText in UTF-8 bytes.
        /// </summary>
        public long DocumentSize { get; set; }

        public DateTime LastSaved { get; set; }

        public string DocumentText { get; set; } = string.Empty;
    }
}
