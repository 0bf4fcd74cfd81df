/*
 * Callers loop from 0 to touchCount and call GetTouch for each index. With no real touches, the
 * single index maps to the left mouse button, and GetTouch returns null when that button is not
 * involved.
 */
using UnityEngine;

/// <summary>
/// 터치 입력. 터치가 없으면 마우스 왼쪽 버튼을 손가락 하나로 본다.
/// </summary>
public class InputEx
{
    static Vector3 lastMousePosition = Vector3.zero;

    public static int touchCount
    {
        get { return (0 < Input.touchCount) ? Input.touchCount : 1; }
    }

    public static TouchEx GetTouch(int index)
    {
        if (0 < Input.touchCount)
        {
            Touch touch = Input.GetTouch(index);
            return new TouchEx(touch.fingerId, touch.phase, touch.position);
        }

        Vector3 mousePosition = Input.mousePosition;
        TouchEx touchEx = null;
        if (Input.GetMouseButtonDown(0))
        {
            touchEx = new TouchEx(0, TouchPhase.Began, mousePosition);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            touchEx = new TouchEx(0, TouchPhase.Ended, mousePosition);
        }
        else if (Input.GetMouseButton(0))
        {
            // Moved or Stationary is judged against the mouse position seen on the previous
            // GetTouch call.
            touchEx = new TouchEx(0, (mousePosition != lastMousePosition) ? TouchPhase.Moved : TouchPhase.Stationary, mousePosition);
        }
        lastMousePosition = mousePosition;
        return touchEx;
    }
}
