// Makes one kind of service for BaseServiceLoader, which finds its factories among its children.
using System;
using QuameVio.Frameworks;

namespace QuameVio.ServerService
{
    public interface IServiceFactory<out T> where T : IService
    {
        /// The type the created service is registered under.
        Type GetServiceType();

        T CreateService(BaseServiceLoader serviceLoader);
    }
}
