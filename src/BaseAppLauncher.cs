/*
 * Boots a BaseApplication supplied by a subclass and passes Unity's frame, GUI, physics, quit and
 * pause callbacks on to it. Awake creates the app, gives it this component for starting
 * coroutines, keeps the GlobalObject alive across scene loads, constructs a ResourceManager and
 * sets the localization language. Only then does it call the app's Init, so these steps finish
 * before the app's own setup.
 */
using UnityEngine;

public abstract class BaseAppLauncher : MonoBehaviour
{
    BaseApplication mApp=null;
    protected abstract BaseApplication CreateApp();
    void Awake()
    {
        useGUILayout = false;
        mApp = CreateApp();
        mApp.mCoroutineStarter = this;
        GlobalVars.InitFinished = false;
        DontDestroyOnLoad(GameObject.Find("GlobalObject"));
        new ResourceManager();
        // Chinese, English and Thailand are mapped to fixed language strings, while any other
        // language uses its enum name.
        if(GameEnviroment.Instance.CurLanguage== Language.Chinese)
        {
            Localization.language = "Chinese";
        }
        else if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            Localization.language = "English";
        }
        else if (GameEnviroment.Instance.CurLanguage == Language.Thailand)
        {
            Localization.language = "Thailand";
        }
        else
        {
            Localization.language = GameEnviroment.Instance.CurLanguage.ToString();
        }
        mApp.Init();
    }

	void Start () {
	}
	
    void Update()
    {
        mApp.Update();
    }
    void OnGUI()
    {
        mApp.OnGUI();
    }
    void FixedUpdate()
    {
        mApp.FixedUpdate();
    }
    void OnApplicationQuit()
    {
        if (mApp != null)
        {
            mApp.OnApplicationQuit();
        }
    }

    public void OnApplicationPause(bool pause)
    {
        if (mApp != null)
        {
            mApp.OnApplicationPause(pause);
        }
    }
}
