/*
 * Defines the stored shape of a message for the Message table and for JSON. It carries identity,
 * text and parameter fields, user details, access flags and optional timestamps. The DbId
 * attributes make it the local auto-incremented key that JSON leaves out, and the queries treat
 * IsDeleted as a soft-delete flag.
 */
using System;
using Newtonsoft.Json;
using SQLite;


namespace WelsaLin.Com.QUAVITO.Models
{
  public class Message
  {
    /// <summary>
    /// These attributes apply to DbId despite the blank line; JsonIgnore keeps the local key out of
    /// serialized messages, which leaves Id and MessageGuid as their identifiers.
    /// </summary>
    [PrimaryKey, AutoIncrement, JsonIgnore]

    public int DbId { get; set; }
    public string Id { get; set; }                        
    public string SortingDateTime { get; set; }     
    public string MessageGuid { get; set; }         // MsgGUID
    public int MessageType { get; set; }            // MsgType  
    public string MessageCategory { get; set; }  
    public string MessageOriginator { get; set; }   // MsgOriginator
    public string MessageTitle { get; set; }        // msgTitle
    public string MessageText { get; set; }         // msgText
    public string MessageParams { get; set; }       // msgParams
    public string MessageUrl { get; set; }
    public string AuthHash { get; set; }
    public string MessageLocation { get;  set; }    // location
    public string RelatedGuid { get; set; }         // EntryID
    public string ReplyTo { get; set; }
    public bool IsEncrypted { get; set; }            // Is Encrypted
    public bool IsBroadcast { get; set; }            // Is Broadcast      
    public bool IsViewed { get; set; }             // IsRead 
    public string UserName { get; set; }
    public string UserId { get; set; }
    public string UserEmail { get; set; }
    public string UserTel { get; set; }
    public int AccessFlags { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    public DateTimeOffset? SubmittedAt { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public bool IsDeleted { get; set; }
    public string Comment { get; set; }
  }
}
