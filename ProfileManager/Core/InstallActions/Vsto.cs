/*
 * Powers of two, so several Vsto values combine in one.
 */
using System;

namespace Setup.Core.InstallActions
{
    [Flags]
    public enum Vsto
    {
        None = 0,
        V30 = 1,
        V40_32 = 2,
        V40_64 = 4
    }
}
