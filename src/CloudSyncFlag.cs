using System;
using System.Reflection;

/// <summary>
/// Marks a LocalUser field that CloudSyncManager keeps in step with the cloud user attribute CloudKey.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CloudSyncFlag : Attribute
{
    public string CloudKey { get; set; }
    public CloudSyncMode UploadMode { get; set; }
    public CloudSyncMode DownloadMode { get; set; }
    public FieldInfo Property { get; set; }

    public CloudSyncFlag()
    {
        UploadMode = CloudSyncMode.UseBetter;
        DownloadMode = CloudSyncMode.UseBetter;
    }
}
