using System.IO;

namespace Jibra.Services;

public static class AppLogger
{
    private static readonly object _gate = new();
    private static StreamWriter? _writer;

    public static void Info(string message) => Write("INFO", message);

    public static void Error(Exception exception, string message) => Write("ERROR", $"{message} {exception}");

    public static void Shutdown()
    {
        lock (_gate)
        {
            _writer?.Dispose();
            _writer = null;
        }
    }

    private static void Write(string level, string message)
    {
        lock (_gate)
        {
            try
            {
                if (_writer is null)
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jibra", "logs");
                    Directory.CreateDirectory(folder);
                    _writer = new StreamWriter(Path.Combine(folder, "jibra.log"), append: true) { AutoFlush = true };
                }

                _writer.WriteLine($"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {level} {message}");
            }
            catch (Exception)
            {
                // A failed write must never take the app down.
            }
        }
    }
}
