// Stand-in for StructureMap 2's static ObjectFactory, which StructureMap 4 no longer has: one
// container for the AppDomain, handed on to StructureMap 4.7.1's Container (whose
// ConfigurationExpression, Scan and AddAllTypesOf are those StructureMap 2 callers use).

using System;

namespace StructureMap
{
    /// <summary>
    /// The AppDomain's one container, reached through static members.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly Container _container = new Container();

        /// <summary>
        /// Adds registrations to the container.
        /// </summary>
        public static void Configure(Action<ConfigurationExpression> configure)
        {
            _container.Configure(configure);
        }

        /// <summary>
        /// The default instance of T.
        /// </summary>
        public static T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }
    }
}
