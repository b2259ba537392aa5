/*
 * Read-only contract exposing total, app-used, maximum and free memory as long values.
 */
namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface IMemoryInfo
    {
        // properties
        long TotalMemory { get; }
        long AppMemoryUsage { get; }
        long MaxMemory { get; }
        long FreeMemory { get; }
    }
}
