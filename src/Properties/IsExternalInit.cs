namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this type, which the compiler needs for the init accessors of records.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}
