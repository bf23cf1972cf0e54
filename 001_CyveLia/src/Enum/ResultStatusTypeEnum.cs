/*
 * Outcome codes sent back after a print request; each name also becomes the result text.
 */
using System;

namespace CyveLia.Enum
{
    public enum ResultStatusTypeEnum
    {
        UnknownError = 0,
        Printed = 1,
        PrintNotFound = 2,
        UnknownPrinterFileType = 3,
        ErrorPrinterDevice = 4,
        PrinterDeviceOff = 5,
    }
}
