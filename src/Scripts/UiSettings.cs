using System;

// Event bus raised when a UI setting changes.
public static class UiSettings
{
    public static event Action Changed;
    /// <summary>
    /// With no subscribers Changed is null and this call does nothing.
    /// </summary>
    public static void NotifyChanged() => Changed?.Invoke();
}
