/*
 * Stores one command string, set only at construction; null is kept as given.
 */
namespace Melbevex.Controls
{
    public class ScriptItem
    {
        public string Command { get; private set; }
        public ScriptItem(string command)
        {
            Command = command;
        }
    }
}
