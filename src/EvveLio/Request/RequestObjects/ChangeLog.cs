/*
 * A list of ChangeLogItem entries that adds no members of its own.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class ChangeLog : List<ChangeLogItem>
    {
    }
}
