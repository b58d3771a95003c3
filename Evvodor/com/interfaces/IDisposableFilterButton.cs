/*
 * Declares an internal contract with a single parameterless Dispose method.
 */
namespace evranex.com.interfaces
{
    interface IDisposableFilterButton
    {
        void Dispose();
    }
}
