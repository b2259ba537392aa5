/*
 * Contract that asynchronously turns image bytes into new bytes for a width and height.
 */
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface IResizeImage
    {
        Task<byte[]> ResizeImageAsync(byte[] imageData, double width, double height);
    }
}
