/*
 * Contract with one parameterless method that exits the running application.
 */
namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface IExitApplication
    {
        void ExitApp();
    }
}
