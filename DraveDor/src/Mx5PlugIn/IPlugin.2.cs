/*
 * Declares a plug-in contract with one bool-returning OnAllLoaded method.
 */
namespace DraveDor.Mx5PlugIn
{
	public interface IPlugin
	{
		bool OnAllLoaded();
	}
}
