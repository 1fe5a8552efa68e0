using Microsoft.Maui.Devices;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// A read-only extension of the app abstract <see cref="IAppEssentials" />.
/// </summary>
public static class AppDeviceIdiom
{
    /// <summary>
    /// <c>true</c> if the device idiom is <paramref name="idiom" />,
    /// otherwise <c>false</c>.
    /// </summary>
    public static bool Is(DeviceIdiom idiom) =>
        App.Essentials.Get<IDeviceInfo>().Idiom == idiom;

    /// <summary>
    /// <c>true</c> if the device idiom is not <paramref name="idiom" />,
    /// otherwise <c>false</c>.
    /// </summary>
    public static bool IsNot(DeviceIdiom idiom) =>
        App.Essentials.Get<IDeviceInfo>().Idiom != idiom;

    /// <summary>
    /// <c>true</c> if <see cref="DeviceIdiom" /> is <c>"Phone"</c>, otherwise
    /// <c>false</c>.
    /// </summary>
    public static bool IsPhone => Is(DeviceIdiom.Phone);

    /// <summary>
    /// <c>true</c> if <see cref="DeviceIdiom" /> is not <c>"Phone"</c>,
    /// otherwise <c>false</c>.
    /// </summary>
    public static bool IsNotPhone => IsNot(DeviceIdiom.Phone);

    /// <summary>
    /// <c>true</c> if this is an Apple phone, otherwise <c>false</c>.
    /// </summary>
    public static bool IsApplePhone =>
        IsPhone
        && App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.iOS;

    /// <summary>
    /// <c>true</c> if this is an Android phone, otherwise <c>false</c>.
    /// </summary>
    public static bool IsAndroidPhone =>
        IsPhone
        && App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.Android;

    /// <summary>
    /// <c>true</c> if this is an Android pad, otherwise <c>false</c>.
    /// </summary>
    public static bool IsAndroidPad => IsAndroid && IsNotPhone;

    /// <summary>
    /// <c>true</c> if this is an Android device, otherwise <c>false</c>.
    /// </summary>
    public static bool IsAndroid =>
        App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.Android;

    /// <summary>
    /// <c>true</c> is platform value string is <c>"Win32NT"</c>, otherwise
    /// <c>false</c>.
    /// </summary>
    public static bool IsWindows =>
        App.Essentials.Get<IDeviceInfo>().Platform.ToString()?.Equals("Win32NT")
        ?? false;

    /// <summary>
    /// <c>true</c> if this is an Apple device, otherwise <c>false</c>.
    /// </summary>
    public static bool IsApple =>
        App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.iOS;
}
