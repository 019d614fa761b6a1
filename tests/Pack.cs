using System.IO.Compression;

/// <summary>
/// Writes a test's own skin pack: a zip whose entries are named by res:// path.
/// </summary>
internal static class Pack
{
    public static void Write(string name, params (string Path, string Text)[] entries)
    {
        var file = Path.Combine(AppContext.BaseDirectory, name);
        File.Delete(file);
        using var zip = ZipFile.Open(file, ZipArchiveMode.Create);
        foreach (var (path, text) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(path["res://".Length..]).Open());
            writer.Write(text);
        }
    }
}
