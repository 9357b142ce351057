using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class SettingsFile : IDisposable
{
    private bool modified;
    private string fileName;
    private readonly bool forceString;
    private bool autoSave;

    /// <summary>
    /// This holds the raw text per key, and objects holds the parsed value cache.
    /// </summary>
    private readonly Dictionary<string, string> config = new Dictionary<string, string>();
    private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

    public SettingsFile(string configFileName, bool write = false, bool forceString = false)
    {
        this.forceString = forceString;
        Load(configFileName, write);
    }

    /// <summary>
    /// Indicate if the SettingsFile should write to file on every change.
    /// </summary>
    /// <returns><c>true</c> if should write allways; otherwise, <c>false</c>.</returns>
    public bool GetAutoSave()
    {
        return autoSave;
    }

    /// <summary>
    /// Modify if the SettingsFile should write to file on every change.
    /// </summary>
    /// <param name="value">Should write to file always.</param>
    public void SetAutoSave(bool value)
    {
        autoSave = value;
    }

    ~SettingsFile()
    {
        Dispose();
    }

    public void Dispose()
    {
        // String-forced configs are never saved, so a default stored on a read stays in memory.
        if (modified && !forceString)
            Save();
    }

    /// <summary>
    /// Access an entry in the config matching the name given.
    /// </summary>
    /// <param name="key">The name of the entry</param>
    /// <param name="defaultValue">The default value to set and return if the value doesn't exist.</param>
    public T GetValue<T>(string key, T defaultValue)
    {
        // Cached objects win over the text. A key cached under one type and read as another throws
        // an InvalidCastException.
        if (objects.ContainsKey(key))
            return (T)objects[key];

        string value;
        bool has = config.TryGetValue(key, out value);

        if (!has)
        {
            // A missing key stores the default, which marks the file modified and saves at once
            // when auto-save is on.
            SetValue(key, defaultValue);
            return defaultValue;
        }

        string typeName = typeof(T).Name;

        object typed;

        if (forceString)
        {
            switch (typeName)
            {
                case "Boolean":
                    // A flag is true only when its text starts with '1', so "true" and "" read as false.
                    typed = value.StartsWith("1", StringComparison.Ordinal);
                    break;
                case nameof(Int32):
                    // Invariant parsing reads "0.5" the same in any locale. Bad or out-of-range text
                    // throws and nothing is cached.
                    typed = Int32.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                    break;
                case nameof(Int64):
                    typed = Int64.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                    break;
                case nameof(Double):
                    typed = Double.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                    break;
                case nameof(String):
                    typed = value;
                    break;
                // Unsupported types cache null, so the cast below throws for a value type T.
                default:
                    typed = null;
                    break;
            }
        }
        else
        {
            switch (typeName)
            {
                case "Boolean":
                    typed = value.StartsWith("1", StringComparison.Ordinal);
                    break;
                case nameof(Int32):
                    typed = Int32.Parse(value);
                    break;
                case nameof(Int64):
                    typed = Int64.Parse(value);
                    break;
                case nameof(Double):
                    typed = Double.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                    break;
                case nameof(String):
                    typed = value;
                    break;
                default:
                    typed = null;
                    break;
            }
        } 

        objects[key] = typed;
        config[key] = value;
        return (T)typed;
    }

    /// <summary>
    /// Set an entry in the config matching the name given.
    /// </summary>
    /// <param name="key">The name of the entry</param>
    /// <param name="value">The value to assign to this entry</param>
    public void SetValue<T>(string key, T value)
    {
        // Flags are stored as "1" or "0" to match the read rule. Other values are written in the
        // invariant culture, as decimals are read.
        if (typeof(T).Name != "Boolean")
            config[key] = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        else
            config[key] = value.ToString() == "True" ? "1" : "0";

        objects[key] = value;
        this.modified = true;

        if (GetAutoSave())
            Save();
    }

    /// <summary>
    /// Reads the specified configuration file.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="write">If this file is in the process of being created with a save, don't show an error that it doesn't exist.</param>
    public void Load(string fileName, bool write)
    {
        config.Clear();
        objects.Clear();
        // The non-short-circuit | makes Read run even when write is true. If the file is absent
        // and write is false, fileName keeps its earlier value, which is null on the first load.
        if (Read(fileName) | write)
            this.fileName = fileName;
    }

    /// <summary>
    /// Read the file containing all the config.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    private bool Read(string fileName)
    {
        if (!File.Exists(fileName))
            return false;
        // Read errors are swallowed, so lines read before the error are kept and true is still
        // returned.
        try
        {
            using (StreamReader reader = File.OpenText(fileName))
            {
                while (!reader.EndOfStream)
                {
                    string temp = reader.ReadLine();
                    // Lines shorter than two characters and lines starting with '#' are skipped.
                    if (temp.Length >= 2 && !temp.StartsWith("#"))
                    {
                        int indexEqu = temp.IndexOf('=');
                        if (indexEqu < 0)
                            continue;
                        // For "volume = 0.5" this gives name "volume" and value "0.5". A later
                        // line with the same name replaces an earlier one.
                        string name = temp.Remove(indexEqu).Trim();
                        string value = temp.Substring(indexEqu + 1).Trim();
                        config[name] = value;
                    }
                }
            }
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Persists the configuration file.
    /// </summary>
    public void Save()
    {
        if (fileName == null)
            return;

        // A failed write keeps the changes marked, so a later save tries again.
        if (Save(fileName))
            this.modified = false;
    }

    /// <summary>
    /// Save the file containing all the config.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    private bool Save(string fileName)
    {
        // String-forced configs can be read but never saved.
        if (forceString)
            throw new InvalidOperationException("Attempting to save a string forced config.");

        try
        {
            StringBuilder saveToFile = new StringBuilder();
            foreach (KeyValuePair<string, string> key in config)
                saveToFile.AppendLine(key.Key + "=" + key.Value);
            File.WriteAllText(fileName, saveToFile.ToString());
        }
        catch
        {
            return false;
        }
        return true;
    }
}
