/*
 * Bit flags read by masking: a value of 3 (active and deleted) still counts as deleted in
 * convertToChangeLogItem.
 */
using System;

namespace EvveLio.Request.RequestObjects
{
    [Flags]
    public enum ResourceStatus
    {
        none = 0,
        active = 1,
        deleted = 2
    }
}
