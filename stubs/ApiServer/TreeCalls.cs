namespace ApiStandIn
{
    public partial class ApiServer
    {
        void addTreeRoutes()
        {
        }
    }
}
