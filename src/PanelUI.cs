/*
 * Emits one particle at each current touch's world position every frame while this panel's
 * GameObject is active, using a single shared particle system.
 */
using UnityEngine;
using UniRx;

public class PanelUI : MonoBehaviour {
    public ParticleSystem particleSystemTouch;

	void Start () {
        UniRx.Observable.EveryUpdate().Subscribe(v => {
            TouchInfoUpdate();
        }).AddTo(this);
    }

    void TouchInfoUpdate() {
        int count = InputEx.touchCount;
        // EveryUpdate is driven by UniRx, not by this object, so it keeps firing while the panel
        // is inactive; this check skips those frames.
        if(false == gameObject.activeSelf) {
            return;
        }

        for(int i = 0; i < count; ++i) {
            TouchEx touchEx = InputEx.GetTouch(i);
            if(null == touchEx) {
                continue;
            }
            FireParticle(touchEx);
        }
    }

    void FireParticle(TouchEx touchEx) {
        if(null == Camera.main) {
            return;
        }
        // The conversion to Vector2 drops the world z value.
        Vector2 p = Camera.main.ScreenToWorldPoint(touchEx.position);
        if(null != particleSystemTouch) {
            particleSystemTouch.transform.position = p;
            particleSystemTouch.Emit(1);
        }
    }
}
