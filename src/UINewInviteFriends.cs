/*
 * Window type that adds nothing to UIWindow beyond a constructor calling the base.
 */
using UnityEngine;

public class UINewInviteFriends : UIWindow
{
    public UINewInviteFriends():base()
    {
    }
}
