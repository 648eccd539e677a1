/*
 * Stores one local position per skin name and moves the object to the entry that matches the
 * current skin whenever it is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkinOffset : MonoBehaviour
{

	public string[] 	SkinsName = new string[3];

    public float[] xOffSet = new float[3];
    public float[] yOffSet = new float[3];

    private bool bInited = false;

    // Use this for initialization
    void Start()
    {
        SkinsName[0] = "CookieCrush";
        SkinsName[1] = "CandyWorld";
        SkinsName[2] = "CookieBlast";
		SkinsName[2] = "FishCrush";     
    }

    /// <summary>
    /// In edit mode, the first enable copies the current position into all three slots as a
    /// starting point; during play, or on later editor enables, it applies the stored position.
    /// </summary>
    void OnEnable()
    {
        if (bInited == false && Application.isPlaying==false)
        {
            for (int i = 0; i < 3; ++i)
            {
                xOffSet[i] = this.transform.localPosition.x;
                yOffSet[i] = this.transform.localPosition.y;
            }
            bInited = true;
        }
        else
        {
            for (int i = 0; i < 3; ++i)
            {
                // Skins are matched by comparing the name strings with the skin enum's ToString,
                // and z is always reset to 0.
                if (SkinsName[i] == GameEnviroment.Instance.CurSkin.ToString())
                {
                    this.transform.localPosition = new Vector3(xOffSet[i], yOffSet[i], 0.0f);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
