/*
 * Printer state from the system printer query: offline, online or absent.
 */
using System;

namespace CyveLia.Enum
{
    public enum PrinterStatusTypeEnum
    {
        Inactive = 0,
        Active = 1,
        NotFound = 2
     }
}
