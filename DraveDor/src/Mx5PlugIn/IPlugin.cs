/*
 * Contract a plug-in implements to be told when loading completes.
 */
namespace DraveDor.Mx5PlugIn
{
    /// <summary>
    /// IPlug Interface
    /// </summary>
    public interface IPlugin
    {
        bool OnAllLoaded();
    }
}
