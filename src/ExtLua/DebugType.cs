/*
 * Defines four step commands: step in, step over, step out, continue.
 */
using LuaInterface;

namespace ExtLua
{
    public enum DebugType
    {
        StepIn,
        StepOver,
        StepOut,
        Continue
    }
}
