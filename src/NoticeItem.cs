/// <summary>
/// A notice of the server (bucket GameNotice, CloudStore.LocalNotice, kept in DB "ServerNotice"): its text and what
/// its OK button opens (OKType "url" with the address, "ui" with the window name, else it just closes).
/// </summary>
public class NoticeItem
{
    public string Id;
    public string DialogContent;
    public string OKType;
    public string OKContent;
    public bool IsRead;
}
