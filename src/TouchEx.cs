using UnityEngine;

/// <summary>
/// 터치 한 개의 정보 (터치와 마우스를 같이 다루기 위함).
/// </summary>
public class TouchEx
{
    public int fingerId;
    public TouchPhase phase;
    public Vector2 position;

    public TouchEx(int fingerId, TouchPhase phase, Vector2 position)
    {
        this.fingerId = fingerId;
        this.phase = phase;
        this.position = position;
    }
}
