/*
 * Request for the resource/move endpoint, sending a list of resource ids and one destination; the
 * response lists items that pair a resource_id with an OperationResult and an Error.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.Resource
{
    public class ResourceMoveRequest : RequestParams<ResourceMoveResponse>
    {
        internal override string endPoint
        {
            get { return "resource/move"; }
        }

        public List<string> resources { get; set; }
        public string dest_resource { get; set; }

        public ResourceMoveRequest(List<string> resources, string destResource)
        {
            this.resources = resources;
            this.dest_resource = destResource;
            // Turns off endless retry on web exceptions for moves.
            infiniteRetryOnWebException = false;
        }
    }

    public class ResourceMoveResponse
    {
        public List<ResourceMoveResponseItem> resources { get; set; }
    }

    public class ResourceMoveResponseItem
    {
        public string resource_id { get; set; }
        public OperationResult result { get; set; }
        public Error error { get; set; }
    }
}
