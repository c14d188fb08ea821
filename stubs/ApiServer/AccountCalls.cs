namespace ApiStandIn
{
    public partial class ApiServer
    {
        void addAccountRoutes()
        {
        }
    }
}
