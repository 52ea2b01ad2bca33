/*
 * Enumerates the script instruction kinds, several of them in a plain form and in suffixed forms
 * such as V5 or V52; their values count up from zero in declaration order.
 */
namespace Melbevex.Scripting
{
    public enum ScriptInstructionIdentifier
    {
        ACQUIRE_AUTHORITY,
        SET_OPERATIONAL,
        MOVE_TO_POSITION,
        MOVE_TO_POSITION_V5,
        GRIP_WORKPIECE,
        GRIP_WORKPIECE_V5,
        RELEASE_WORKPIECE,
        JOG_TO_BLOCK,
        JOG_TO_BLOCK_V52,
        SET_NUMERIC_PARAMETER,
        ASSERT_NUMERIC_PARAMETER,
        PAUSE_EXECUTION,
        GO_TO_LINE,
        SET_CONTROL_OUTPUT,
        SET_CONTROL_OUTPUT_V5,
        WAIT_FOR_STATUS
    }
}
