/*
 * Runs a synchronous function on the thread pool and returns its task.
 */
using System;
using System.Threading.Tasks;

namespace Aml.Engine.Services.LibraryService
{
    public static class AsyncExt
    {
        public static Task<T> ToTask<T>(Func<T> function) => Task.Run(function);
    }
}
