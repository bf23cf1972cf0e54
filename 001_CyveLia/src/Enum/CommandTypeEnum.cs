/*
 * Selects whether a print request carries a base64 image or plain text.
 */
using System;

namespace CyveLia.Enum
{
    public enum CommandTypeEnum
    {
        PrintImage = 0,
        PrintText =1
   
    }
}
