/*
 * Member names form the two URL paths that the listener answers.
 */
using System;

namespace CyveLia.Enum
{
    public enum RequestTypeEnum
    {
        Getprinters = 0,
        PrintDocument = 1
     }
}
