/*
 * Tags each entry the HTTP listener reports as a connect, disconnect or plain log.
 */
using System;

namespace CyveLia.Enum
{
    public enum HttpListenerLogTypeEnum
    {
        Connected = 0,
        Disconnect = 1,
        Log = 2
    }
}
