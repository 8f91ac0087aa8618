/*
 * Saves and loads player-made game-mode presets as JSON files with a .preset extension, kept in a
 * folder under Application.persistentDataPath. Saving serializes the settings on the calling
 * thread and writes the file on a new thread. Loading lists the folder and parses each file,
 * skipping any that fail. Both the write and the file listing happen only when Platform.cloudSaves
 * is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using static SaveState;
using UnityEngine;

public class GameModePlayerPresetManager
{
    [Serializable]
    public class PlayerPreset
    {
        /// <summary>
        /// JsonUtility writes fields, not properties, so Name is not stored in the file; on load it
        /// is set to the file's full path.
        /// </summary>
        public string Name { get; set; }
        public List<SaveState.GameModeSettingSaveInfo> Settings;
    }

    private const string FOLDER = "presets";

    public static bool TrySaveNewPreset(List<GameModeSettingSaveInfo> settings)
    {
        Debug.LogWarning($"SaveNewPreset. settings={settings.Count}.");
        if (!Directory.Exists($"{Application.persistentDataPath}/{FOLDER}"))
        {
            if (!Directory.CreateDirectory($"{Application.persistentDataPath}/{FOLDER}").Exists)
            {
                return false;
            }
        }

        // The name comes from a random number, so two saves can pick the same name, and the later
        // write then replaces the earlier file.
        var filename = $"Preset_{UnityEngine.Random.Range(0, 100000):#10}";

        filename = string.Join("_", filename.Split(Path.GetInvalidPathChars()));

        string path = Application.persistentDataPath + "/" + FOLDER + "/" + filename + ".preset";
        
        PlayerPreset _data = new PlayerPreset()
        {
            Settings = settings
        };
        string json = JsonUtility.ToJson(_data);
        // Returns true as soon as the write thread starts, before the file exists; any error from
        // the write surfaces on that thread, not here.
        new Thread(delegate () { ThreadsafeSave(path, json); }).Start();
		
        return true;
    }
    
    public static List<PlayerPreset> GetAllSavedPresets()
    {
        var presets = new List<PlayerPreset>();
        foreach (var file in GetListOfPresetFiles())
        {
            if (TryLoadFileDataFromAbsolutePath(file, out GameModePlayerPresetManager.PlayerPreset preset))
            {
                presets.Add(preset);
            }
        }

        return presets;
    }

    private static List<string> GetListOfPresetFiles()
    {
        var files = new List<string>();
        string folder = $"{Application.persistentDataPath}/{FOLDER}";
        if (Platform.cloudSaves == null && Directory.Exists(folder))
        {
            foreach (var saveFile in new DirectoryInfo(folder).GetFiles("*.preset",SearchOption.TopDirectoryOnly))
            {
                files.Add(saveFile.FullName);
            }
        }
	    
        return files;
    }
    
    private static bool TryLoadFileDataFromAbsolutePath(string path, out PlayerPreset playerPreset)
    {
        playerPreset = null;

        if (File.Exists(path))
        {
            try
            {
                using (FileStream stream = File.Open(path, FileMode.Open))
                {
                    using (var reader = new StreamReader(stream))
                    {
	                    var json = reader.ReadToEnd();
	                    playerPreset = JsonUtility.FromJson<PlayerPreset>(json);
	                    playerPreset.Name = stream.Name;
                    }
                    
                    stream.Close();
                }
            }
            catch (Exception exception)
            {
                // Any read or parse exception is logged, and that preset is left out of
                // GetAllSavedPresets' result.
                Debug.Log("Couldn't load or parse preset file: " + path);
                Debug.LogException(exception);
            }
        }
        else
        {
            Debug.Log("Couldn't find file: " + path);
        }

        return playerPreset != null;
    }
    
	private static void ThreadsafeSave(string path, string mirrorRoot)
	{
        WELVEREL_Utils.SafeDebugLog("Saving preset to " + path);

        // When cloud saves exist nothing is written here, and GetListOfPresetFiles likewise lists
        // nothing, so file presets exist only without cloud saves.
        if (Platform.cloudSaves == null)  // overriden platform with no cloud saves
        {
            File.WriteAllText(path, mirrorRoot);
        }

        System.Threading.Thread.MemoryBarrier();
	}

}
