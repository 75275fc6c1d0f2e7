using System;

namespace NotionLiteBaseUtil
{
    /// <summary>
    /// Features a base unit reports in its discovery reply (tags 0xE1 and 0xE2).
    /// </summary>
    [Flags]
    public enum FeatureFlags : uint
    {
        Unknown = 0,
        Lite = 0x1,
        FixedIP = 0x2,
        FutureFlags = 0x80000000
    }
}
