using System;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Extensions;
using Newtonsoft.Json;
using SQLite;
using System.Linq;

namespace WelsaLin.Com.QUAVITO.Models
{
  /// <summary>
  /// Local row for a proposed change to a lexicon or grammar entry. The [Ignore] properties below
  /// exist only for display binding and are neither stored nor serialised.
  /// </summary>
  public class PropItem
  {
    /// <summary>
    /// 0 means "not inserted yet". SaveItemAsync uses that to choose between insert and update.
    /// </summary>
    [PrimaryKey, JsonIgnore, AutoIncrement]
    public int DbId { get; set; }
    public string Id { get; set; }  // ItemId
    public string SortingDateTime { get; set; }
    public string NickName { get; set; }
    public string ProposalTitle { get; set; }   // entry-items for both lexicon, grammar, phrases & vocabulary
    public string ProposalEntry { get; set; }   // proposal detail for both lexicon, grammar, phrases & vocabulary
    public string ProposalType { get; set; }
    public string ProposedSolution { get; set; }
    public string ProposalRemarks { get; set; }
    public string MemberId { get; set; }
    public string FullName { get; set;         }
    public string Email                        { get; set; }
    public string PhoneNumber                  { get; set; }
    public string Country                      { get; set; }
    public string EntryGuid                    { get; set; }
    public string RelatedGuid                  { get; set; }

    public int ProposalUpVote                  { get; set; }
    public int ProposalDownVote                { get; set; }
    public bool IsApproved                     { get; set; }
    public bool IsSubmitted                    { get; set; }
    /// <summary>
    /// Bit flags of type DataIs. Queries treat Default (0) as ordinary user data, the Demo bit as
    /// sample data and the Synced bit as synced.
    /// </summary>
    public int DataFlags                       { get; set; }

    public DateTimeOffset? SubmittedAt { get; set; }                //SubmittedDate
    public bool IsDeleted {  get; set; }

    public DateTimeOffset? UpdatedAt { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }

    // SQLite.Ignore, attribute signifies that this property could be set when you construct your client
    // side type, but it is not something that you want to store locally and sync to Azure.

    // this is for the OLGSD BindingProp to be local //
    [JsonIgnore, Ignore] // local only //
    public string BindingProp1Text               { get; set; } // Nickname / from
    /// <summary>
    /// Not stored, so after a reload this holds null until it is filled again.
    /// </summary>
    [JsonIgnore, Ignore] // local only //
    public string BindingProp2Text               { get; set; } // Specialization / message
    [JsonIgnore, Ignore] // local only //
    public string BindingProp3Text               { get; set; } // BindingDate / email-hash
    [JsonIgnore, Ignore] // local only
    public string BindingProp4Text               { get; set; }  // BindingSortDate for sorting
    [JsonIgnore, Ignore] // local only //
    public string BindingH1Text                  { get; set; } // BindingTitle
    [JsonIgnore, Ignore] // local only //
    public string BindingH2Text                  { get; set; } // Proposal content
    [JsonIgnore, Ignore] // local only //
    public string BindingLikeCountLabel          { get; set; } // label for upvote (notifyLikeLabel)
    [JsonIgnore, Ignore] // local only //
    public string BindingLikeImageSource         { get; set; } // image for upvote (notifyLikeImage)
    [JsonIgnore, Ignore] // local only //
    public string DataValidationMessage          { get; set; }
    [JsonIgnore, Ignore] // local only //
    public string ListingType { get; set; }

    public override string ToString()
    {
      // Guards Substring. Entries that are null or shorter than 20 characters are printed whole. A
      // null entry gives "type : ".
      if (ProposalEntry == null || ProposalEntry.Length < 20)
      {
        return ProposalType + " : " + ProposalEntry;
      }
      // Cuts the entry to its first 20 characters. For example, a 30-character entry shows only
      // 20.
      return ProposalType + " : " + ProposalEntry.Substring(0,20);
    }
  }
}
