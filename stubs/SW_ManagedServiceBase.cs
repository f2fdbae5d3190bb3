// Stand-in for the com.hp.siam framework (not to be had here): the base class of a managed
// service provider and the contract a singleton provider implements.
namespace com.hp.siam
{
    public abstract class SW_ManagedServiceBase
    {
        public virtual string Publisher { get { return ""; } }

        public virtual string Description { get { return ""; } }

        public virtual string ID { get; set; }
    }
}

namespace com.hp.siam.contracts
{
    // Nothing calls through the contract, so it declares nothing.
    public interface IzGenericSingletonServiceContract
    {
    }
}
