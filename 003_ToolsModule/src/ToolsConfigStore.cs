/*
 * Reads and writes the Tools module settings as XML through one shared serializer. Load never
 * throws: it returns default settings when the file is missing, when it is not a settings
 * document, or when reading fails. Save creates the parent folder first, then reports access and
 * IO failures as InvalidOperationException with a readable message.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ToolsModule;

internal static class ToolsConfigStore
{
    /// <summary>
    /// Built once for the root settings type and shared by Load and Save.
    /// </summary>
    private static readonly XmlSerializer s_serializer = new(typeof(ToolsModuleConfiguration));

    internal static ToolsModuleConfiguration Load(string configPath)
    {
        if (!File.Exists(configPath))
        {
            return new ToolsModuleConfiguration();
        }

        try
        {
            using FileStream stream = File.OpenRead(configPath);
            // The as-cast plus ?? covers a null or mismatched result, and the catch below covers
            // malformed XML, so callers always get an instance.
            return s_serializer.Deserialize(stream) as ToolsModuleConfiguration
                ?? new ToolsModuleConfiguration();
        }
        catch
        {
            return new ToolsModuleConfiguration();
        }
    }

    internal static void Save(ToolsModuleConfiguration config, string configPath)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentException.ThrowIfNullOrWhiteSpace(configPath);

        string directory = Path.GetDirectoryName(configPath)!;
        // A bare file name gives an empty directory, so creation is skipped and the file is
        // written relative to the current working directory.
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        try
        {
            using FileStream stream = File.Create(configPath);
            s_serializer.Serialize(stream, config);
        }
        catch (UnauthorizedAccessException)
        {
            throw new InvalidOperationException(
                "The configuration folder is read-only — Tools settings could not be saved to:\n" + configPath +
                "\n\nFlow loaded the existing configuration successfully. " +
                "To save changes, make the folder writable.");
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException(
                "Tools settings could not be written to:\n" + configPath + "\n\n" + ex.Message);
        }
    }
}
