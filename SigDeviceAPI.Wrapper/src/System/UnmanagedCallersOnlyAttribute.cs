namespace System.Runtime.InteropServices
{
    /// <summary>
    /// net48 has no UnmanagedCallersOnlyAttribute; the compiler accepts this declaration,
    /// and stubs/dnne finds the exports by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class UnmanagedCallersOnlyAttribute : Attribute
    {
        public Type[]? CallConvs;
        public string? EntryPoint;
    }
}
