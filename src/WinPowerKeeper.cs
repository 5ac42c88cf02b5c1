/*
 * Asks Windows through SetThreadExecutionState to keep the system awake, or drops that request.
 */
using System.Runtime.InteropServices;

namespace TabPulseWin;

static class WinPowerKeeper
{
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern uint SetThreadExecutionState(uint esFlags);

    const uint ES_CONTINUOUS       = 0x80000000;
    const uint ES_SYSTEM_REQUIRED  = 0x00000001;

    public static void ApplyPreventSleep(bool enable)
    {
        try
        {
            // ES_CONTINUOUS alone clears the earlier requirement; the return value is ignored and
            // exceptions are swallowed.
            SetThreadExecutionState(enable ? (ES_CONTINUOUS | ES_SYSTEM_REQUIRED) : ES_CONTINUOUS);
        }
        catch { }
    }
}
