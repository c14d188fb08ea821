/*
 * An interface with one member, RemoveHandler, taking and returning nothing.
 */
namespace EvveLio.Collections
{
    public interface IWeakEventHandler
    {
        void RemoveHandler();
    }
}
