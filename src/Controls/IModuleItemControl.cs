/*
 * Declares a contract for controls that are told, through a single callback, when their module
 * item changes.
 */
namespace Melbevex.Controls
{
    public interface IModuleItemControl
    {
        void OnModuleChange(ModuleItem item);
    }
}
