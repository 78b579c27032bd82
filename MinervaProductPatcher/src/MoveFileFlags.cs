using System;

namespace MinervaProductPatcher
{
    /// <summary>
    /// dwFlags of MoveFileEx.
    /// </summary>
    [Flags]
    enum MoveFileFlags : uint
    {
        DelayUntilReboot = 4
    }
}
