/// <summary>
/// Which back-end the cloud classes talk to (CloudInitializing picks its address by it).
/// </summary>
public enum CloudServerType
{
    Kii,
    LandeTro,
}
