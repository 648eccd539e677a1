/// <summary>
/// How much the player tends to pay, from LocalUser.PayScore (LocalUser.GetPayLevel): below MiserScore Miser, below
/// NormalScore Normal, below PayTrendScore PayTrender, else Payer.
/// </summary>
public enum PayLevel
{
    Miser,
    Normal,
    PayTrender,
    Payer,
    Free,
    None,
}
