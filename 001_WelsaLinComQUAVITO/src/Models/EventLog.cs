/*
 * Maps an event record to a SQLite table whose auto-increment DbId is local only. JsonIgnore keeps
 * DbId out of JSON, so the string Id is what survives serialization.
 */
using System;

using SQLite;

using Newtonsoft.Json;

namespace WelsaLin.Com.QUAVITO.Models
{
    public class EventLog
    {
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int DbId { get; set; }

        public string Id { get; set; }

        public string SortingDateTime { get; set; }

        public string MemberId { get; set; }

        public string EventName { get; set; }

        public string EventType { get; set; }

        public DateTimeOffset? CreatedAt { get; set; }

        public DateTimeOffset? UpdatedAt { get; set; }

        public string Comment { get; set; }
    }
}
