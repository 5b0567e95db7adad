using System;

/// <summary>
/// Payload of the update event sent through SdkManager.Event; result is 1 for a successful update.
/// </summary>
[Serializable]
public class UpdateLogData
{
    public string app_version;
    public string to_version;
    public string source;
    public int result;
}
