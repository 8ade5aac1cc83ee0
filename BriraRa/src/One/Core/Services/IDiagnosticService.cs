/*
 * Reports memory limits and display details, both as plain strings.
 */
namespace One.Core.Services
{
    public interface IDiagnosticService
    {
        string MemoryLimits { get; }
        string DisplayInfo { get; }
    }
}
