// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.CAEX;

namespace Aml.Engine.Services
{
    /// <summary>
    /// Gives new CAEX objects names that their siblings do not have yet, while not suspended.
    /// </summary>
    public interface IUniqueName
    {
        bool IsSuspended { get; }

        void Suspend();

        void Resume();
    }

    public class UniqueNameService : IUniqueName
    {
        private int _suspensions;

        public static UniqueNameService Register()
        {
            var service = new UniqueNameService();
            ServiceLocator.Register<IUniqueName>(service);
            return service;
        }

        public static void UnRegister(IUniqueName service)
        {
            if (ServiceLocator.GetService<IUniqueName>() == service) ServiceLocator.UnRegister<IUniqueName>();
        }

        public bool IsSuspended => _suspensions > 0;

        /// <summary>
        /// Stops making names unique until as many Resume calls as Suspend calls are made.
        /// </summary>
        public void Suspend() => _suspensions++;

        public void Resume() => _suspensions = Math.Max(0, _suspensions - 1);

        /// <summary>
        /// The name, or the name with the first free number appended ("Name_1", "Name_2" ...) when
        /// another element of the sequence has it; unchanged while no service is active, unless
        /// NamedElementSequence.UniqueName asks for it.
        /// </summary>
        internal static string UniqueName<T>(CAEXSequence<T> sequence, string name, T element) where T : CAEXObject
        {
            if (!NamedElementSequence.UniqueName && ServiceLocator.GetService<IUniqueName>() is not { IsSuspended: false } || string.IsNullOrEmpty(name)) return name;
            var taken = new HashSet<string>(sequence.Where(e => !e.Equals(element)).Select(e => e.Name));
            if (!taken.Contains(name)) return name;
            int number = 1;
            while (taken.Contains($"{name}_{number}")) number++;
            return $"{name}_{number}";
        }
    }
}
