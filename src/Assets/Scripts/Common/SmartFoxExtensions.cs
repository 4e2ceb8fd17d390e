using System;
using System.Globalization;
using SmartFoxClientAPI.Data;

// Typed reads of SmartFox room and user variables: the default when the variable is missing or cannot be read as that type.
public static class SmartFoxExtensions
{
    public static T GetVariable<T>(this Room room, string name, T defaultValue)
    {
        return ValueOr(room.GetVariable(name), defaultValue);
    }

    public static T GetVariable<T>(this User user, string name, T defaultValue)
    {
        return ValueOr(user.GetVariable(name), defaultValue);
    }

    private static T ValueOr<T>(object value, T defaultValue)
    {
        if (value is T)
        {
            return (T)value;
        }
        if (value == null)
        {
            return defaultValue;
        }
        try
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }
}
