/*
 * Animates an NGUI UISprite by switching its sprite name on a timer to numbered frames built from
 * a prefix. Update advances one frame each time more than 1/frameRate seconds have passed, using
 * Timer's clock, and wraps over frameCount. When looping is off, it shows defaultSprite and stops
 * once the last frame is reached. ResetToBeginningPos restarts from frame zero.
 */
using UnityEngine;
/// <summary>
/// Used to automatically display a sequence of textures in an NGUI UISprite.
/// </summary>
public class FramedSprite : MonoBehaviour
{
	public bool	bLoop = true;
    public string prefix; // e.g. idle_ ==> idle_1, idle_2, ...
    public int frameCount;
    public float frameRate; // per second

    public bool isPlaying = false;

	private UISprite m_sprite;
	private float m_lastFrameTime;
    private int curFrame = 0;
    public string defaultSprite;
    private int randFrameStart = 0;
    void Start()
    {
        m_sprite = GetComponent<UISprite>();
        m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
        // The integer Random.Range excludes its upper bound, so playback starts at a random frame
        // from 0 to 7.
        curFrame = Random.Range(0, 8);
    }

    public void ResetToBeginningPos()
    {
        isPlaying = true;
        curFrame = 0;
    }
   
	void Update()
    {
        // With bLoop off, this runs every frame once curFrame reaches frameCount - 1, so
        // defaultSprite stays shown until ResetToBeginningPos sets curFrame back to 0.
        if (!bLoop && curFrame + 1 >= frameCount)
        {
            isPlaying = false;
            m_sprite.spriteName = defaultSprite;
            return;
        }

        if (Timer.GetSysTimeSinceStartUp() - m_lastFrameTime > 1.0f / frameRate)
        {
            m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
            ++curFrame;

            // Sprite names are 1-based: with prefix "idle_", frameCount 4 and curFrame 5, idx is 1
            // and the sprite becomes "idle_2".
            int idx = (curFrame + randFrameStart) % frameCount;
            m_sprite.spriteName = prefix + (idx+1);
        }
    }
}
