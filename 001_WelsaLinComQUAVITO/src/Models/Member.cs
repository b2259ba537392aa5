/*
 * Maps a member account to a SQLite row and to JSON. DbId is the local auto-increment key and is
 * left out of JSON, while Id, MemberId and UserId are separate string identifiers.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace WelsaLin.Com.QUAVITO.Models
{
    public class Member
    {
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int DbId { get; set; }

        public string Id { get; set; }

        public string SortingDateTime { get; set; }

        public string MemberId { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Title { get; set; }

        public string NickName { get; set; }

        public string UserName { get; set; }

        public string UserId { get; set; }

        public string PictureUrl { get; set; }

        public string PhoneNumber { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostCode { get; set; }

        public string Country { get; set; }

        public string AppVersion { get; set; }

        public string DeviceInfo { get; set; }

        /// <summary>
        /// UserGroup and AccessFlags are plain integers that default to 0, and nothing here limits
        /// their values.
        /// </summary>
        public int UserGroup { get; set; }

        public int AccessFlags { get; set; }

        public DateTimeOffset? CreatedAt { get; set; }

        public DateTimeOffset? UpdatedAt { get; set; }

        public bool IsDeleted { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Formats as first name, last name, then e-mail in parentheses. Null parts print as empty,
        /// so a member with nothing set shows " ()".
        /// </summary>
        public override string ToString()
        {
            return $"{FirstName} {LastName} ({Email})";
        }
    }
}
