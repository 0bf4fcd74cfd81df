/*
 * Every frame, scrolls a UITexture's UV rect by deltaTime times the per-axis scales, wrapping each
 * offset into the range 0 to 1.
 */
using UnityEngine;

public class UVAnimate : MonoBehaviour
{
    /// <summary>
    /// テクスチャ
    /// </summary>
    public UITexture texture;

    /// <summary>
    /// xのUV時間スケール
    /// </summary>
    public float xTimeScale;

    /// <summary>
    /// yのUV時間スケール
    /// </summary>
    public float yTimeScale;

    // Use this for initialization
    void Start()
    {
        if (null == texture)
        {
            texture = GetComponent<UITexture>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (null != texture)
        {
            Rect rect = texture.uvRect;
            // Worked example: x 0.95 plus 0.1 seconds at scale 1 gives 1.05, which wraps to 0.05.
            rect.x = Mathf.Repeat(rect.x + Time.deltaTime * xTimeScale, 1);
            rect.y = Mathf.Repeat(rect.y + Time.deltaTime * yTimeScale, 1);
            texture.uvRect = rect;
        }
    }
}
