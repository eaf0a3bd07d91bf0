namespace Aml.Editor.PlugInManager.Loader
{
    /// <summary>
    /// Result of a plug-in source call: whether it succeeded, what it returned and, on failure, why.
    /// </summary>
    public class Response<T>
    {
        public bool Success { get; set; }
        public T Result { get; set; }
        public string Message { get; set; }
    }
}
