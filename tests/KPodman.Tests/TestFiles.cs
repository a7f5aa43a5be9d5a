using System.Text;

namespace KPodman.Tests;

/// <summary>
/// A temporary folder removed after the test.
/// </summary>
internal sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("kpodman-").FullName;

    public string File(string relative, byte[] contents)
    {
        string full = System.IO.Path.Combine(Path, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllBytes(full, contents);
        return full;
    }

    public string File(string relative, string text) => File(relative, Encoding.UTF8.GetBytes(text));

    public void Dispose() => Directory.Delete(Path, recursive: true);
}

/// <summary>
/// Builds POD archives byte by byte, little-endian as the formats are.
/// </summary>
internal static class PodBytes
{
    /// <summary>
    /// POD1: count, comment[80], then per entry name[32], size, offset, then the data.
    /// </summary>
    public static byte[] Pod1(params (string Name, string Text)[] files)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write(files.Length);
        writer.Write(Fixed("POD1 comment", 80));
        int offset = 84 + 40 * files.Length;
        foreach (var (name, text) in files)
        {
            writer.Write(Fixed(name, 32));
            writer.Write(text.Length);
            writer.Write(offset);
            offset += text.Length;
        }
        foreach (var (_, text) in files)
        {
            writer.Write(Encoding.Latin1.GetBytes(text));
        }
        writer.Flush();
        return stream.ToArray();
    }

    public static byte[] Fixed(string text, int length)
    {
        var bytes = new byte[length];
        Encoding.Latin1.GetBytes(text).CopyTo(bytes, 0);
        return bytes;
    }
}
