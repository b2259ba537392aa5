using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    /// <summary>
    /// One row of the admin members list: the member and the texts shown for it.
    /// </summary>
    public class MemberViewModel : CheckBoxSelection
    {
        public Member MemberObject { get; set; }
        public string SortingDateTime { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string NickName { get; set; }
        public string Email { get; set; }
        public string AppVersion { get; set; }
        public string DeviceInfo { get; set; }
    }
}
