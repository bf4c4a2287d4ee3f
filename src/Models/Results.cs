namespace Jibra.Models;

public record ConversionResult(bool Success, string Message);

public record UpdateCheckResult(bool IsUpdateAvailable, string Message, string? DownloadUrl);

public record KeyboardLayoutInfo(string Id, string Name);
