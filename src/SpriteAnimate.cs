/*
 * Each Play restarts from frame 0 and advances by Time.deltaTime, so the animation slows with
 * timeScale. After the last frame it stops and leaves that frame showing.
 */
using UnityEngine;

/// <summary>
/// 스프라이트 프레임 애니메이션 (타일을 눌렀을 때의 스프라이트).
/// Play하면 namePrefix + 0 부터 frameCount-1 까지 차례로 바꾼다.
/// </summary>
public class SpriteAnimate : MonoBehaviour
{
    public string namePrefix = "";
    public int frameCount = 0;
    public float framesPerSecond = 30f;

    UISprite sprite = null;
    float playTime = 0f;
    bool playing = false;

    public void Play()
    {
        // The sprite is fetched on Play, so SetFrame changes nothing before the first Play.
        sprite = GetComponent<UISprite>();
        playTime = 0f;
        playing = (0 < frameCount);
        SetFrame(0);
    }

    void Update()
    {
        if (!playing)
        {
            return;
        }

        playTime += Time.deltaTime;
        // Example: at 30 frames per second, 0.1 seconds in gives frame 3.
        int frame = (int)(playTime * framesPerSecond);
        if (frame >= frameCount)
        {
            playing = false;
            return;
        }
        SetFrame(frame);
    }

    void SetFrame(int frame)
    {
        if (null != sprite && 0 < frameCount)
        {
            sprite.spriteName = namePrefix + frame.ToString();
        }
    }
}
