/*
 * Declares items bound to an InteractionModule that receive attach, detach, idle and task-event
 * callbacks.
 */
namespace Melbevex
{
    public interface IInteractionModuleItem
    {
        InteractionModule Module { get; }

        void OnAttach();

        void OnDetach();

        void OnIdle();

        void OnEvent(InteractionTaskEvent e);
    }
}
