/*
 * file is 0 and folder is 1, the values that ChangeLogItem.resource_type carries.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum ResourceType
    {
        file,
        folder
    }
}
