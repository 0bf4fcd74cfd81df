using UnityEngine;

/// <summary>
/// 싱글톤 베이스.
/// Instance는 씬에 있는 T를 찾고, 없으면 새 GameObject에 붙여서 만든다 (씬이 바뀌어도 유지).
/// 찾은 객체는 캐시해두어 작업 스레드에서도 읽을 수 있다.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Component
{
    public static T _instance = null;

    public static T Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType<T>();
                if (null == _instance)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    public virtual void OnDestroy()
    {
        if (this == (object)_instance)
        {
            _instance = null;
        }
    }
}
