/// <summary>
/// Kind of a game message between friends; its number picks the text "MessageType{n}" of Localization.
/// </summary>
public enum KiiMsgType
{
    SendFriendRequest,
    AskHeart,
    SendAskHeart,
    SendGiftHeart,
    AskUnLockHelp,
    AgreeUnLockHelp,
    AskReduceRiddleTime,
    SendReduceRiddleTime,
}
