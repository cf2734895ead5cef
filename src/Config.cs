using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection.Emit;
using UnityEngine;
using MiniJSON;

public static class Config
{
    private static Dictionary<string, string> database = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Populates the database with json.
    /// </summary>
    public static void Init()
    {
        var asset = Resources.Load("config-defaults") as TextAsset;
        if (asset != null)
        {
            var dictionary = Json.Deserialize(asset.text) as IDictionary<string, object>;
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                {
                    database[pair.Key] = pair.Value.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Returns every key saved to the database.
    /// </summary>
    public static ICollection<string> GetAllValueNames()
    {
        return database.Keys;
    }

    /// <summary>
    /// Returns a string from a key.
    /// The value is retrieved from the player preferences if it exists.
    /// Otherwise, the default value in the database is returned.
    /// Note: Keys cannot have any whitespace at the beginning or end.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static string GetString(string name)
    {
        name = name.Trim();
        if (database.ContainsKey(name))
        {
            return PlayerPrefs.HasKey(name)
                ? PlayerPrefs.GetString(name).Trim()
                : database[name];
        }

        throw new KeyNotFoundException();
    }

    /// <summary>
    /// Sets a key's value to the specified string.
    /// Note: Keys cannot have any whitespace at the beginning or end.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <param name="value">Value to save to the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static void SetString(string name, string value)
    {
        if (database.ContainsKey(name))
        {
            PlayerPrefs.SetString(name.Trim(), value.Trim());
        }
        else
        {
            throw new KeyNotFoundException();
        }
    }

    /// <summary>
    /// Returns an integer from a key.
    /// Returns 0 when the value could not be parsed as an integer or if an empty string.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static int GetInt(string name)
    {
        var value = GetString(name);
        try
        {
            return int.Parse(value);
        }
        catch (FormatException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Sets a key's value to the specified integer.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <param name="value">Value to save to the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static void SetInt(string name, int value)
    {
        SetString(name, value.ToString());
    }

    /// <summary>
    /// Returns a float from a key.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static float GetFloat(string name)
    {
        var value = GetString(name);
        return float.Parse(value);
    }

    /// <summary>
    /// Sets a key's value to the specified float.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <param name="value">Value to save to the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static void SetFloat(string name, float value)
    {
        SetString(name, value.ToString());
    }

    /// <summary>
    /// Returns a boolean from a key.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static bool GetBool(string name)
    {
        var value = GetString(name);
        return System.Convert.ToBoolean(value);
    }

    /// <summary>
    /// Sets a key's value to the specified boolean.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <param name="value">Value to save to the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static void SetBool(string name, bool value)
    {
        SetString(name, value.ToString());
    }

    /// <summary>
    /// Resets a key's value to the default.
    /// Sets to the default value by deleting the player preferences value.
    /// </summary>
    /// <param name="name">Name of the key in the database.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the key does not exist in the database.</exception>
    public static void Reset(string name)
    {
        if (database.ContainsKey(name))
        {
            PlayerPrefs.DeleteKey(name);
        }
        else
        {
            throw new KeyNotFoundException();
        }
    }
}
