/*
 * Contract returning the build version code as a plain integer.
 */
namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface IBuildVersionCode
    {
        int Get();
    }
}
