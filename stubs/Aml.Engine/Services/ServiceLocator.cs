// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
namespace Aml.Engine.Services
{
    /// <summary>
    /// Holds one registered service per service type.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> Services = new();

        private static readonly Dictionary<Type, Stack<object>> Previous = new();

        public static void Register<T>(T service) where T : class
        {
            lock (Services) Services[typeof(T)] = service;
        }

        public static void UnRegister<T>() where T : class
        {
            lock (Services) Services.Remove(typeof(T));
        }

        /// <summary>
        /// The service registered under T or, failing that, the first registered service that is a T.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            lock (Services)
                return Services.TryGetValue(typeof(T), out var service) ? (T)service : Services.Values.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Registers a service for a while: the service registered before it comes back at EndService.
        /// </summary>
        public static void BeginService<T>(Func<T> register, out T service) where T : class
        {
            var previous = GetService<T>();
            lock (Services)
            {
                if (!Previous.TryGetValue(typeof(T), out var stack)) Previous[typeof(T)] = stack = new Stack<object>();
                stack.Push(previous);
            }
            service = register();
        }

        public static void EndService<T>(Action<T> unRegister, T service) where T : class
        {
            unRegister(service);
            object previous = null;
            lock (Services)
            {
                if (Previous.TryGetValue(typeof(T), out var stack) && stack.Count > 0) previous = stack.Pop();
            }
            if (previous is T restored) Register(restored);
        }

        /// <summary>
        /// The registered lookup service, or a new one.
        /// </summary>
        public static LookupService QueryService => GetService<LookupService>() ?? LookupService.Register();

        /// <summary>
        /// The lookup service, which updates the references to renamed objects.
        /// </summary>
        public static LookupService AutoUpdateService => QueryService;

        public static ExternalReferenceResolver ExternalReferenceResolverService => GetService<ExternalReferenceResolver>();
    }
}
