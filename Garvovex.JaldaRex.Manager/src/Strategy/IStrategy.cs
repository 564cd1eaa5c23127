/*
 * Contract for running a whole workflow on one context through Launch.
 */
namespace Garvovex.JaldaRex.Manager.Strategy
{
    public interface IStrategy<in T>
    {
        void Launch(T context);
    }
}
