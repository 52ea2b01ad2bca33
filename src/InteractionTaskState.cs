/*
 * Lists the states an interaction task passes through; ModuleItem treats any state after Started
 * as ended.
 */
namespace Melbevex
{
    public enum InteractionTaskState
    {
        Ready,
        Started,
        Finished,
        Canceled,
        /// <summary>
        /// A failed status poll shows the module as offline.
        /// </summary>
        Failed
    }
}
