namespace WelsaLin.Com.Q2A.Models
{
    /// <summary>
    /// A row of system information for MainPageViewModel.SysInfoItems.
    /// </summary>
    public class SysInfoItem
    {
    }
}
