using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Binäre Speicherdatei unter Application.persistentDataPath.
/// Der Aufrufer schreibt/liest die Werte selbst (BinaryWriter/BinaryReader);
/// die Callbacks laufen im aufrufenden (Haupt-)Thread, nur die Dateizugriffe sind asynchron.
/// </summary>
[Serializable]
public class FileManager
{
    [Tooltip("Dateiname relativ zu Application.persistentDataPath (je Manager eindeutig).")]
    [SerializeField] private string fileName = "save.dat";

    private string FilePath => Path.Combine(Application.persistentDataPath, fileName);

    public bool Exists => File.Exists(FilePath);

    /// <summary>Schreibt die Datei neu (erst in eine .tmp-Datei, dann ersetzen).</summary>
    public async Task SaveAsync(Action<BinaryWriter> write)
    {
        byte[] data;
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                write?.Invoke(writer);
            data = stream.ToArray();
        }

        string path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await File.WriteAllBytesAsync(temp, data);
        File.Move(temp, path, true);
    }

    /// <summary>Liest die Datei, falls vorhanden, und übergibt sie dem Callback.</summary>
    public async Task LoadAsync(Action<BinaryReader> read)
    {
        if (!Exists) return;
        string path = FilePath;
        byte[] data = await File.ReadAllBytesAsync(path);

        using (var reader = new BinaryReader(new MemoryStream(data), System.Text.Encoding.UTF8))
        {
            try
            {
                read?.Invoke(reader);
            }
            catch (EndOfStreamException)
            {
                Debug.LogError($"FileManager: {path} ist unvollständig oder hat ein altes Format.");
            }
        }
    }
}
