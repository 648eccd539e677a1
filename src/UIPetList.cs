/*
 * Shows every pet from PetManager as a two-row grid of buttons beside a detail panel, and lets the
 * player level up owned pets or draw a hidden pet with pet points or coins. OnCreate builds one
 * button per pet and collects the body-image tweeners. RefreshPetList sorts the pets into display
 * slots. OnPetClick, driven by UIButton.current, binds the two action buttons and calls
 * RefreshPetInfo, which writes needGold, needPoint and basePoint for the level-up, draw and help
 * handlers to read. Level-ups and draws play a tween on the large image and do their real work
 * when its scale tween finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

public class UIPetList : UIWindow
{
    /// <summary>
    /// One button per entry of PetManager.PetsList; slot k displays m_showPets[k], a pairing that
    /// OnPetClick and RefreshPetList depend on.
    /// </summary>
    List<UIButton> m_pets = new List<UIButton>();
    /// <summary>
    /// Display order of the pets: it has the same count as PetsList, regrouped by RefreshPetList.
    /// </summary>
    List<PetData> m_showPets = new List<PetData>();
    UISprite m_bigimg1;
    UILabel m_petName;
    UILabel m_petSkill;
    UILabel m_petSkillNext;
    UILabel m_unlock;
    UILabel m_petLevel;
    UILabel m_petType;
    UILabel m_levelUpNeedPointLabel;
    UIButton m_petitem;
    UIButton m_levelUpBtn;
    UIButton m_levelUpGoldBtn;
    UIButton m_petTypeTips;
    UIButton m_levelUpTips;
    /// <summary>
    /// Costs of the next action as last computed by RefreshPetInfo; they describe whichever pet
    /// that method last handled, and the click handlers and the coin help tip read them later.
    /// </summary>
    int needGold;
    int needPoint;
    int basePoint;
    Transform m_enough;
    Transform m_notenough;
    NumberDrawer m_gold;
    UISprite m_cookiePic;
    TweenColor m_colorBoard;
    /// <summary>
    /// Selected pet: SetShowPet presets it before showing, OnPetClick replaces it, and DrawHidenPet
    /// clears it.
    /// </summary>
    PetData m_selectPet;
    UIScrollView m_scrollview;

    public UIPetList()
    {

    }

    /// <summary>
    /// BodyImg0 comes first, then BodyImg1 onward wherever such a child exists; ChangeBodyImg and
    /// PlayLevelUpAim index this list by a pet id cast to int.
    /// </summary>
    List<TweenAlpha> m_petsBodyImgTweeners = new List<TweenAlpha>();

    /// <summary>
    /// Set once cloud login has succeeded, so OnUpdate rebuilds the list only one time per window
    /// instance.
    /// </summary>
    bool m_refreshForCloud = false;

    public override void OnCreate()
    {
        base.OnCreate();
        m_petitem = GetChildComponent<UIButton>("Pet");
        m_levelUpBtn = GetChildComponent<UIButton>("LevelUpBtn");
        m_levelUpGoldBtn = GetChildComponent<UIButton>("LevelUpGoldBtn");
        m_bigimg1 = GetChildComponent<UISprite>("LevelUpImg");
        m_petName = GetChildComponent<UILabel>("PetName");
        m_petLevel = GetChildComponent<UILabel>("PetLevel");
        m_petSkill = GetChildComponent<UILabel>("PetSkill");
        m_petType = GetChildComponent<UILabel>("PetType");
        m_levelUpNeedPointLabel = GetChildComponent<UILabel>("NeedPointText");
        m_petSkillNext = GetChildComponent<UILabel>("PetSkilleNext");
        m_unlock = GetChildComponent<UILabel>("Unlock");
        m_enough = GetChildComponent<Transform>("Enough");
        m_notenough = GetChildComponent<Transform>("NotEnough");
        m_gold = GetChildComponent<NumberDrawer>("GoldNum");
        m_cookiePic = GetChildComponent<UISprite>("Cookie");
        m_colorBoard = GetChildComponent<TweenColor>("ColorBoard");
        m_scrollview = GetChildComponent<UIScrollView>("List");

        Transform tf_bodyImgs = GetChildComponent<Transform>("BodyImgs");

        TweenAlpha tweenAlpha = tf_bodyImgs.Find("BodyImg0").GetComponent<TweenAlpha>();
        m_petsBodyImgTweeners.Add(tweenAlpha);

        // i runs one ahead of j: the first pet reuses the template button itself, and each later
        // pet clones it.
        int i = 1;
        for (int j = 0; j < PetManager.Singleton.PetsList.Count; j++)
        {
            GameObject tmpObj = null;
            if (i == 1)
            {
                tmpObj = this.m_petitem.gameObject;
            }
            else
            {
                tmpObj = GameObject.Instantiate(this.m_petitem.gameObject);
                tmpObj.transform.parent = this.m_petitem.transform.parent;
                tmpObj.transform.localScale = this.m_petitem.transform.localScale;
                tmpObj.transform.localPosition = this.m_petitem.transform.localPosition;
                // Places clone i in column (i - 1) / 2 and row (i - 1) % 2 of the grid; for
                // example i = 4 gives column 1 and row 1, so the clone sits 108 right of and 108
                // below the template.
                tmpObj.transform.LocalPositionX(this.m_petitem.transform.localPosition.x + (i - 1) / 2 * 108);
                tmpObj.transform.LocalPositionY(this.m_petitem.transform.localPosition.y - (i - 1) % 2 * 108);
            }
            UIButton thebtn = tmpObj.GetComponent<UIButton>();
            this.m_pets.Add(thebtn);
            // Every pet button shares OnPetClick, which tells them apart through UIButton.current.
            UIToolkits.AddChildComponentMouseClick(tmpObj, this.OnPetClick);

            // A body image is optional for each pet; a missing BodyImg child just adds no tweener.
            Transform find = tf_bodyImgs.Find("BodyImg" + i);
            if (find != null)
            {
                TweenAlpha tweenAlpha2 = tf_bodyImgs.Find("BodyImg" + i).GetComponent<TweenAlpha>();
                m_petsBodyImgTweeners.Add(tweenAlpha2);
            }

            i++;
        }

        this.AddChildComponentMouseClick("CancelBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        m_petTypeTips = GetChildComponent<UIButton>("PetTypeTips");
        this.AddChildComponentMouseClick("PetTypeHelp", delegate { m_petTypeTips.gameObject.SetActive(true); });
        this.AddChildComponentMouseClick("PetTypeTips", delegate { m_petTypeTips.gameObject.SetActive(false); });

        m_levelUpTips = GetChildComponent<UIButton>("PetLevelUpTip");
        this.AddChildComponentMouseClick("BuyPetPointHelp", delegate
        {
            UILabel txt = UIToolkits.FindComponent<UILabel>(m_levelUpTips.transform, "CurPetDiscount");
            // Fills the help text with quarter, half and three-quarter fractions of basePoint
            // truncated to int; for example basePoint 100 gives 25, 50 and 75.
            txt.text = string.Format(Localization.Get("LevelUpWithCoinHelp3"), (int)(basePoint * 0.25), (int)(basePoint * 0.5), (int)(basePoint * 0.75));
            m_levelUpTips.gameObject.SetActive(true);
        });
        this.AddChildComponentMouseClick("PetLevelUpTip", delegate { m_levelUpTips.gameObject.SetActive(false); });
    }

    //抽箱子而获得到的隐藏精灵
    void DrawHidenPet()
    {
        m_selectPet = null;
        // Clears the selection first so that RefreshPetList and the simulated click below start
        // from the newly drawn pet.
        PetObj petObj = PetManager.Singleton.DrawHidenPet();
        RefreshPetList();
        // The drawn pet is now owned, so RefreshPetList has moved it into the owned group; its new
        // slot is looked up instead of reused.
        int index = m_showPets.FindIndex(m => 
        {
            return m.id == petObj.petData.id;
        });
        // Simulates a click on that slot so OnPetClick selects it and refreshes the details, then
        // clears current.
        UIButton.current = m_pets[index];
        OnPetClick();
        UIButton.current = null;

        CloudLoginManager.Instance.UploadUserData();
        // Re-enables the buttons that OnGetSpinPet disabled before the animation.
        m_levelUpBtn.isEnabled = true;
        m_levelUpGoldBtn.isEnabled = true;

        if (GameEnviroment.Instance.EnableGA)
        {
            // needPoint still holds the draw cost that RefreshPetInfo read from GetSpinPetNeed
            // before the draw.
            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "PetPoint", needPoint, "Pet", "DrawPet");
        }

        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
    }

    //抽取获得宠物
    void OnGetSpinPet()
    {
        // A needGold of zero means RefreshPetInfo found that pet points alone cover the draw.
        if (needGold == 0)
        {
            // The buttons stay disabled until DrawHidenPet re-enables them after the animation,
            // which blocks a second draw in the meantime.
            m_levelUpBtn.isEnabled = false;
            m_levelUpGoldBtn.isEnabled = false;
            if (PetManager.Singleton.UsePetPoint(needPoint))
            {
                PlayUnlockPetAim(DrawHidenPet);
            }
        }
        else
        {
            PaymentManager.CoinsEvent = "PetSpin";

            // The coin path is charged needGold and logs analytics and a purchase before any pet
            // points are used.
            if (PaymentManager.GetInstance().ConsumeCoins(needGold))
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Pet:" + PurchasedItem.Item_GetPet.ToString() + "_Gold");
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins", needGold, "Pet", PurchasedItem.Item_GetPet.ToString());
                }

                TDGAItem.OnPurchase(PurchasedItem.Item_GetPet.ToString(), 1, needGold);

                // After paying coins, the draw spends the player's whole current pet point balance
                // instead of needPoint.
                if (PetManager.Singleton.UsePetPoint(LocalUser.Current.PetPoint)) //抽取获得宠物，使用宠物升级点
                {
                    PlayUnlockPetAim(DrawHidenPet);
                }
            }
            else
            {
                // When coins fall short, the store opens on its coin tab with the cart marked as
                // coming from this window.
                PaymentManager.GetInstance().CartType = "UIPet";
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
            // Re-reads the costs for the selected pet, since coins or points may have changed.
            RefreshPetInfo(m_selectPet);
        }
    }

    //宠物升级
    void OnLevelUpClick()
    {
        PetObj petObj = PetManager.Singleton.GetPetObj(m_selectPet.id);
        // Level 5 is the cap; at the cap the panel is only refreshed, which shows the max-level
        // text.
        if (petObj.level == 5)
        {
            RefreshPetInfo(m_selectPet);
            return;
        }

        // This window deducts nothing itself; it only compares the balance with needGold, which is
        // zero when points suffice.
        if (LocalUser.Current.Coins < needGold)
        {
            PaymentManager.GetInstance().CartType = "UIPet";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            RefreshPetInfo(m_selectPet);
            return;
        }

        // Disabled until the animation callback below re-enables them, so a second click cannot
        // start another level-up meanwhile.
        m_levelUpBtn.isEnabled = false;
        m_levelUpGoldBtn.isEnabled = false;

        // Every state change runs in the animation callback, so the level-up is applied only after
        // the scale tween finishes.
        PlayLevelUpAim(() =>
        {
            PetManager.Singleton.LevelUp(m_selectPet.id);
            CloudLoginManager.Instance.UploadUserData();
            RefreshPetInfo(m_selectPet);
            m_levelUpBtn.isEnabled = true;
            m_levelUpGoldBtn.isEnabled = true;
            MissionManager.Instance.InvokeMission(MissionManager.MissionCase.UpgragePet);
            // RefreshPetList updates the Lv text on the grid button.
            RefreshPetList();
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
            LocalUser.Current.ChangePayScore(PayScores.PetUser);
        });
    }

    /// <summary>
    /// Lets other code re-enable both action buttons, for example after they were left disabled.
    /// </summary>
    public void RefreshLevelUpBtn()
    {
        m_levelUpGoldBtn.isEnabled = true;
        m_levelUpBtn.isEnabled = true;
    }

    void PlayLevelUpAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        // Shows the selected pet's own body sprite, taken from the tweener whose index equals its
        // id.
        m_bigimg1.spriteName = m_petsBodyImgTweeners[(int)m_selectPet.id].GetComponent<UISprite>().spriteName;
        m_bigimg1.MakePixelPerfect();

        TweenAlpha tween = m_bigimg1.GetComponent<TweenAlpha>();
        TweenScale scale = m_bigimg1.GetComponent<TweenScale>();
        tween.direction = AnimationOrTween.Direction.Forward;
        // Each tween is reset before playing, so repeated uses restart from the beginning.
        tween.ResetToBeginning();
        tween.PlayForward();
        scale.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        scale.PlayForward();
        // EventDelegate.Set replaces any earlier handler; the handler clears itself, so the
        // callback runs once per play.
        EventDelegate.Set(scale.onFinished, delegate ()
        {
            scale.onFinished.Clear();
            m_bigimg1.gameObject.SetActive(false);
            callback();
        });
    }

    //播放抽取宠物的动画，弹跳的那个阶段
    void PlayUnlockPetAim(System.Action callback)
    {
        m_bigimg1.gameObject.SetActive(true);
        // Unlike PlayLevelUpAim, this always shows a fixed placeholder sprite, because the drawn
        // pet is not known until the callback runs.
        m_bigimg1.spriteName = "BlockBigNone";
        m_bigimg1.MakePixelPerfect();

        TweenAlpha tween = m_bigimg1.GetComponent<TweenAlpha>();
        TweenScale scale = m_bigimg1.GetComponent<TweenScale>();
        tween.direction = AnimationOrTween.Direction.Forward;
        tween.ResetToBeginning();
        tween.PlayForward();
        scale.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        scale.PlayForward();
        EventDelegate.Set(scale.onFinished, delegate ()
        {
            scale.onFinished.Clear();
            m_bigimg1.gameObject.SetActive(false);
            callback();
        });
    }

    void OnPetClick()
    {
        // Acts only when a button is current: during an NGUI click, or when OnShow or DrawHidenPet
        // set it by hand.
        if (UIButton.current == null)
        {
            return;
        }
        m_petTypeTips.gameObject.SetActive(false);
        m_levelUpTips.gameObject.SetActive(false);
        // The slot index maps the button to its pet through the shared ordering of m_pets and
        // m_showPets.
        int index = m_pets.IndexOf(UIButton.current);
        PetData petdata = m_showPets[index];
        // Shrinks every button and hides every selection mark before enlarging the clicked one.
        foreach (UIButton a in this.m_pets)
        {
            a.GetComponent<TweenScale>().PlayReverse();
            a.transform.FindComponent<UISprite>("Select").gameObject.SetActive(false);
        }
        TweenScale component = UIButton.current.transform.transform.GetComponent<TweenScale>();
        component.direction = AnimationOrTween.Direction.Forward;
        component.ResetToBeginning();
        component.PlayForward();

        m_selectPet = petdata;//当前按下的按钮数据
        
        // Owned pets bind both action buttons to level-up and unowned pets with weight above zero
        // bind them to the draw; unowned zero-weight pets rebind nothing here.
        if (PetManager.Singleton.GetPetObj(petdata.id) != null)
        {
            UIButton.current.transform.FindComponent<UISprite>("Select").gameObject.SetActive(true);
            AddChildComponentMouseClick("LevelUpBtn", OnLevelUpClick);
            AddChildComponentMouseClick("LevelUpGoldBtn", OnLevelUpClick);
            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("PetLevelUp");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = Localization.Get("PetLevelUp");
        }

        if (petdata.weight > 0
            && PetManager.Singleton.GetPetObj(petdata.id) == null)
        {
            AddChildComponentMouseClick("LevelUpBtn", OnGetSpinPet);
            AddChildComponentMouseClick("LevelUpGoldBtn", OnGetSpinPet);
            GetChildComponent<UILabel>("PetLevelUpTxt1").text = Localization.Get("GetHidePet");
            GetChildComponent<UILabel>("PetLevelUpTxt2").text = Localization.Get("GetHidePet");
        }
        
        if (petdata.weight == 0
            || PetManager.Singleton.GetPetObj(petdata.id) != null)
        {
            // Owned or zero-weight pets show their collect color as the cookie sprite ("Item" plus
            // the enum value) and as the board tint; a color without a case falls back to a
            // neutral tint and a star sprite.
            m_cookiePic.spriteName = "Item" + ((int)petdata.collectColor);
            switch (petdata.collectColor)
            {
                case (TBlockColor.Purple):
                    m_colorBoard.to = new Color(0.8784314f, 0.24313726f, 0.8784314f, 0.69803923f);
                    break;
                case (TBlockColor.Green):
                    m_colorBoard.to = new Color(0.45490196f, 0.78431374f, 0.21176471f, 0.69803923f);
                    break;
                case (TBlockColor.Blue):
                    m_colorBoard.to = new Color(0.11372549f, 0.6862745f, 0.8980392f, 0.69803923f);
                    break;
                case (TBlockColor.Yellow):
                    m_colorBoard.to = new Color(0.9254902f, 0.70980394f, 0f, 0.69803923f);
                    break;
                default:
                    m_colorBoard.to = new Color(0.8666667f, 0.85490197f, 0.78431374f, 0.69803923f);
                    m_cookiePic.spriteName = "slot-star-star-big";
                    break;
            }
        }
        else
        {
            // Undrawn hidden pets get no cookie sprite and a white tint.
            m_cookiePic.spriteName = string.Empty;
            m_colorBoard.to = new Color(1f, 1f, 1f);
        }
        // The tint tween starts from the board's current color, so switching pets blends instead
        // of jumping; the FishCrush skin skips it.
        if (GameEnviroment.Instance.CurSkin != SkinName.FishCrush)
        {
            m_colorBoard.from = m_colorBoard.GetComponent<UISprite>().color;
            m_colorBoard.ResetToBeginning();
            m_colorBoard.PlayForward();
            m_colorBoard.gameObject.SetActive(true);
        }
        RefreshPetInfo(petdata);
    }

    void ChangeBodyImg(PetEnum petID)
    {
        // Only the image whose index equals the id fades in and all others fade out; if the id
        // matches no index, every image fades out.
        int petID_Num = (int)petID;
        for (int i = 0; i < m_petsBodyImgTweeners.Count; i++)
        {
            if (i == petID_Num)
            {
                m_petsBodyImgTweeners[i].PlayForward();
            }
            else
            {
                m_petsBodyImgTweeners[i].PlayReverse();
            }
        }
    }

    //刷新宠物金币和升级点、未获取宠物预览的内容
    void RefreshPetInfo(PetData pet)
    {
        // Fills the shared cost fields for levelling this pet; the hidden-pet branch below
        // overwrites them with draw costs.
        PetManager.Singleton.GetLevelUpNeed(pet.id, out needGold, out needPoint, out basePoint);
        var obj = PetManager.Singleton.GetPetObj(pet.id);
        var get = obj != null;
        // Unowned pets with weight above zero are hidden draw targets and show placeholders; owned
        // and zero-weight pets show their real name and type.
        if (!get && pet.weight != 0)
        {
            ChangeBodyImg(PetEnum.None);
            if (pet.weight == 0)
            {
                m_petName.text = Localization.Get("LockHiePet");
                m_petType.text = "????";
            }
            else
            {
                m_petName.text = Localization.Get("HidePet");
                m_petType.text = "????";
            }
        }
        else
        {
            ChangeBodyImg(pet.id);
            m_petName.text = pet.name;
            m_petType.text = Localization.Get("PetType" + (int)PetManager.Singleton.GetPetData(pet.id).type);
        }
        //宠物等级
        if (get)
        {
            PetObj obj2 = PetManager.Singleton.GetPetObj(pet.id);
            m_petLevel.text = string.Format("Lv {0}", obj2.level);
        }
        else
        {
            m_petLevel.text = "Lv ?";
        }
        //宠物技能
        string skill = string.Empty;
        string nextlvskill = string.Empty;
        PetManager.Singleton.GetPetSkillDescription(pet.id, out skill, out nextlvskill);
        if (get)
        {
            m_petSkill.text = skill;
            PetObj tmpObj = PetManager.Singleton.GetPetObj(pet.id);
            // Below the level cap, the next-level skill and the cost area show; at the cap they
            // hide and the max-level text shows instead.
            if (tmpObj.level < 5)
            {
                m_petSkillNext.gameObject.SetActive(true);
                this.GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(true);
                m_unlock.gameObject.SetActive(false);
                m_petSkillNext.text = nextlvskill;
                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("PetLevelNeedPoint");
                this.GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();
                // A needGold of zero shows the enough panel; otherwise the missing points, the
                // coin price and a hint string appear.
                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString();
                    // For example, a rate of 0.25 formats 75 into the hint, while any rate above
                    // 0.9 uses the fixed text instead.
                    float percent = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if (percent > 0.9f)
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    }
                    else
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1 - percent) * 100));
                    }
                    m_gold.SetNumberRapid(this.needGold);
                }
            }
            else
            {
                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkillNext.gameObject.SetActive(false);
                this.GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
                m_unlock.gameObject.SetActive(true);
                m_unlock.text = Localization.Get("PetMaxLevel");
                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);
            }
        }
        else
        {
            m_unlock.gameObject.SetActive(true);
            // Zero-weight pets not yet owned show the stage that opens them, their real skill, and
            // no cost area.
            if (pet.weight == 0)
            {
                m_unlock.text = string.Format(Localization.Get("UnLockPetList"), pet.openStage);
                m_enough.gameObject.SetActive(false);
                m_notenough.gameObject.SetActive(false);
                m_levelUpNeedPointLabel.gameObject.SetActive(false);
                m_petSkill.text = skill;
            }
            else
            {
                // Replaces the level-up costs with the draw costs, which OnGetSpinPet and
                // DrawHidenPet then use.
                PetManager.Singleton.GetSpinPetNeed(out needGold, out needPoint, out basePoint);
                m_petSkill.text = "????";
                m_levelUpNeedPointLabel.gameObject.SetActive(true);
                m_levelUpNeedPointLabel.text = Localization.Get("GetHidePetPoint");
                this.GetChildComponent<UILabel>("PetPoint").text = basePoint.ToString();
                if (needGold == 0)
                {
                    m_notenough.gameObject.SetActive(false);
                    m_enough.gameObject.SetActive(true);
                }
                else
                {
                    m_enough.gameObject.SetActive(false);
                    m_notenough.gameObject.SetActive(true);
                    UIToolkits.FindComponent<UILabel>(m_notenough, "PetPoint1").text = needPoint.ToString();
                    float percent = PetManager.Singleton.GetLevelUpRate(basePoint, LocalUser.Current.PetPoint);
                    if (percent > 0.9f)
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = Localization.Get("PetLevelNeedPoint4");
                    }
                    else
                    {
                        UIToolkits.FindComponent<UILabel>(m_notenough, "NotEnoughTxt3").text = string.Format(Localization.Get("PetLevelNeedPoint3"), (int)((1 - percent) * 100));
                    }

                    m_gold.SetNumberRapid(needGold);
                }
                m_unlock.text = Localization.Get("HidePet");
            }
            m_petSkillNext.gameObject.SetActive(false);
            this.GetChildComponent<UILabel>("PetSkilleNext1").gameObject.SetActive(false);
        }
    }

    //指定显示的宠物
    public void SetShowPet(PetEnum petid)
    {
        // Only records the choice; OnShow uses it to pick the slot and scroll to it.
        m_selectPet = PetManager.Singleton.GetPetData(petid);
    }

    //UIPetList显示
    public override void OnShow()
    {
        base.OnShow();

        // Clears every button's enlarged state and selection mark left from the last time the
        // window was open.
        foreach (UIButton a in this.m_pets)
        {
            a.GetComponent<TweenScale>().PlayReverse();
            a.transform.FindComponent<UISprite>("Select").gameObject.SetActive(false);
        }
        m_petTypeTips.gameObject.SetActive(false);
        RefreshPetList();
        // With no preset pet, slot 0 is chosen; otherwise the preset pet's slot after regrouping.
        int select = ((m_selectPet == null) ? 0 : this.m_showPets.FindIndex(p => 
        {
            return p.id == m_selectPet.id;
        }));
        UIButton.current = this.m_pets[select];
        // Scrolls the selected column into view, where column = select / 2; for example, with the
        // template at x 0 and select 5, x is -216. The result is clamped to the range -1024 to
        // -20.
        float x = -(this.m_petitem.transform.localPosition.x + select / 2 * 108);
        if (x < -1024)
        {
            x = -1024;
        }
        if (x > -20)
        {
            x = -20;
        }
        this.m_scrollview.transform.LocalPositionX(x);
        // Shifting the panel and moving clipOffset by the opposite amount keeps the clip region
        // over the same content.
        this.m_scrollview.panel.clipOffset = new Vector2(-x, this.m_scrollview.panel.clipOffset.y);

        // Simulates a click on the chosen slot so the details and tint match it, then clears
        // current.
        OnPetClick();
        UIButton.current = null;
    }

    void RefreshPetList()
    {
        // Filled only on the first call, which gives the list its size; later calls overwrite its
        // slots in place.
        if (m_showPets.Count == 0)
        {
            m_showPets.AddRange(PetManager.Singleton.PetsList);
        }
        // The first pass counts zero-weight pets and owned weighted pets to find where each group
        // starts.
        int hideNum = 0;
        int getNum = 0;
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetData item = PetManager.Singleton.PetsList[i];
            if (item.weight == 0)
            {
                hideNum++;
            }
            else
            {
                if (PetManager.Singleton.GetPetObj(item.id) != null)
                {
                    getNum++;
                }
            }
        }
        // The second pass puts zero-weight pets first, then owned weighted pets, then unowned
        // weighted pets, keeping PetsList order within each group. For example, A (weight 0), B
        // (owned), C (not owned) and D (weight 0) give hideNum 2 and getNum 1, so the order is A,
        // D, B, C.
        int getIndex = 0;
        int hideIndex = 0;
        int lockIndex = 0;
        for (int j = 0; j < PetManager.Singleton.PetsList.Count; j++)
        {
            PetData obj = PetManager.Singleton.PetsList[j];
            int index = 0;
            if (obj.weight == 0)
            {
                index = hideIndex;
                hideIndex++;
            }
            else if (PetManager.Singleton.GetPetObj(obj.id) != null)
            {
                index = hideNum + getIndex;
                getIndex++;
            }
            else
            {
                index = hideNum + getNum + lockIndex;
                lockIndex++;
            }
            m_showPets[index] = obj;
        }
        // Moves every button to its slot's grid cell and sets its sprite by state: owned pets show
        // their block sprite and level, unowned zero-weight pets a variant with a _1 suffix, and
        // other unowned pets the None sprite.
        for (int k = 0; k < m_showPets.Count; k++)
        {
            PetData item = m_showPets[k];
            UIButton item2 = m_pets[k];
            item2.gameObject.SetActive(true);
            item2.transform.LocalPositionX(this.m_petitem.transform.localPosition.x + k / 2 * 108);
            item2.transform.LocalPositionY(this.m_petitem.transform.localPosition.y - k % 2 * 108);
            UISprite component = item2.transform.FindComponent<UISprite>("State");
            component.gameObject.SetActive(true);
            if (PetManager.Singleton.GetPetObj(item.id) != null)
            {
                item2.normalSprite = "Block" + TypeExtend.ToInt(item.id);
                item2.transform.FindComponent<UISprite>("State").gameObject.SetActive(false);
                PetObj obj2 = PetManager.Singleton.GetPetObj(item.id);
                item2.transform.FindComponent<UILabel>("LevelTxt").text = "Lv" + obj2.level;
            }
            else
            {
                if (item.weight == 0)
                {
                    item2.normalSprite = "Block" + TypeExtend.ToInt(item.id) + "_1";
                }
                else
                {
                    item2.normalSprite = "None";
                }
                item2.transform.FindComponent<UILabel>("LevelTxt").text = string.Empty;
                item2.transform.FindComponent<UISprite>("State").gameObject.SetActive(true);
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Rebuilds the list once after cloud login succeeds, since ownership may have changed.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && !m_refreshForCloud)
        {
            m_refreshForCloud = true;
            RefreshPetList();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Hiding this window while the challenge list is visible and no sub window remains calls
        // PopPetList on it and hides all HUD items.
        if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null
            && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible && LoginState.Instance.SubWindowCount == 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().PopPetList();
            HudManager.Instance.HideAllItem();
        }
    }
}
