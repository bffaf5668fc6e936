/*
 * Stores login credentials in the platform secure store through SecureStorage, and stores chart
 * choices and the first-run flag in plain app preferences through Preferences.
 */
using Microsoft.Maui.Storage;

namespace Torrivan.Utils;

public static class PreferencesUtil
{
    private static readonly string userId_key = "userId";
    private static readonly string password_key = "password";
    private static readonly string chartType_key = "chartType";
    private static readonly string chartRange_key = "chartRange";
    private static readonly string appFirstRun_key = "appFirstRun";

    public static async Task SaveCredential(string userId, string password)
    {
        await SecureStorage.Default.SetAsync(userId_key, userId);
        await SecureStorage.Default.SetAsync(password_key, password);
    }

    public static void RemoveCredential()
    {
        SecureStorage.Default.Remove(userId_key);
        SecureStorage.Default.Remove(password_key);
    }

    public static async Task UpdatePassword(string password)
    {
        await SecureStorage.Default.SetAsync(password_key, password);

    }

    /// <summary>
    /// Gives null when nothing has been saved, as after RemoveCredential.
    /// </summary>
    public static async Task<string> GetUserId()
    {
        return await SecureStorage.Default.GetAsync(userId_key);
    }

    public static async Task<string> GetPassword()
    {
        return await SecureStorage.Default.GetAsync(password_key);
    }


    /// <summary>
    /// Both chart types share one key that holds weight or step; the default is weight, so an unset
    /// key makes this true and IsStepChart false, and any other stored value makes both false.
    /// </summary>
    public static bool IsWeightChart()
    {
        return string.Equals(Preferences.Default.Get(chartType_key, defaultValue: "weight"), "weight");
    }

    public static void SetWeightChart()
    {
        Preferences.Default.Set(chartType_key, "weight");
    }

    public static bool IsStepChart()
    {
        return string.Equals(Preferences.Default.Get(chartType_key, defaultValue: "weight"), "step");
    }

    public static void SetStepChart()
    {
        Preferences.Default.Set(chartType_key, "step");
    }

    public static void SetChartRange(string range)
    {
        Preferences.Default.Set(chartRange_key, range);
    }

    /// <summary>
    /// The range is stored as a string, and 10 is returned when none has been set.
    /// </summary>
    public static string GetChartRange()
    {
        return Preferences.Default.Get(chartRange_key, defaultValue: "10");
    }



    /// <summary>
    /// This stays true until SetAppFirstRun(false) is called, because a missing key falls back to
    /// true.
    /// </summary>
    public static bool AppFirstRun()
    {
        return Preferences.Default.Get(appFirstRun_key, defaultValue: true);
    }

    public static void SetAppFirstRun(bool firstRun)
    {
        Preferences.Default.Set(appFirstRun_key, firstRun);
    }
}
