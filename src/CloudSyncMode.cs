/// <summary>
/// How CloudSyncManager merges a synced LocalUser field with the cloud's value.
/// UseBetter/UseLower keep the larger/smaller, UseClient/UseServer take one side, Mix keeps local changes made since the
/// last upload, Customer runs the method registered with AddCustomerSyncMethod.
/// </summary>
public enum CloudSyncMode
{
    UseBetter,
    UseLower,
    UseClient,
    UseServer,
    Mix,
    Customer,
}
