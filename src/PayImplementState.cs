/// <summary>
/// Where a PayImplement's initialisation is: PaymentManager.Pay waits while Initing and initialises again after InitFailue.
/// </summary>
public enum PayImplementState
{
    Initing,
    InitSuccess,
    InitFailue,
}
