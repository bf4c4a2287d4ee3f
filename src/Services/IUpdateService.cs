using Jibra.Models;

namespace Jibra.Services;

public interface IUpdateService
{
    Task<UpdateCheckResult> CheckForUpdatesAsync();
}

public class PlaceholderUpdateService(string channel) : IUpdateService
{
    public Task<UpdateCheckResult> CheckForUpdatesAsync() =>
        Task.FromResult(new UpdateCheckResult(false, $"Update checks are not configured for the {channel} channel.", null));
}
