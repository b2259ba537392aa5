namespace WelsaLin.Com.QUAVITO.Utilities
{
    /// <summary>
    /// Holder for small shared helpers, imported with "using static"; it has no members yet.
    /// </summary>
    public static class Misc
    {
    }
}
