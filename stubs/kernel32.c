/* Stand-in for Windows' kernel32 on Linux: only SetThreadExecutionState, which WinPowerKeeper calls.
   Mono maps kernel32.dll to its own process, so this is loaded with LD_PRELOAD. Like Windows, it keeps
   the calling thread's state, starting at ES_CONTINUOUS, and returns the previous one; it prints each call's flags. */
#include <stdio.h>

#define ES_CONTINUOUS 0x80000000u

static __thread unsigned int state = ES_CONTINUOUS;

unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int previous = state;
    fprintf(stderr, "SetThreadExecutionState(0x%08X)\n", flags);
    /* Without ES_CONTINUOUS the flags only reset the idle timers once; the kept state stays. */
    if (flags & ES_CONTINUOUS)
        state = flags;
    return previous;
}
