/*
 * On every toggle change, animates a sprite's radial-90 fill toward the toggle's state and tweens
 * the label colour.
 */
using System;
using UnityEngine;
using UniRx;

public class ToggleExRadial90 : MonoBehaviour {
	public UIToggle toggle;
	public Color color = Color.clear;
	public UISprite sprite;
	public UILabel label;

	private IDisposable disposable;

	/// <summary>
	/// Falls back to the UIToggle on this object; with neither, the effect never runs.
	/// </summary>
	void Start () {
		if (null == toggle) {
			toggle = GetComponent<UIToggle> ();
		}
		if (null != toggle) {
			toggle.onChange.Add (new EventDelegate(OnChangeToggle));
		}
	}

	void OnChangeToggle() {
		if (null == toggle) {
			return;
		}
		// Cancels a fill still in progress. The new fill starts from the current fillAmount, so a
		// quick re-toggle reverses smoothly.
		if (null != disposable) {
			disposable.Dispose ();
		}
		sprite.fillDirection = UISprite.FillDirection.Radial90;

		// At 6 per second, a full sweep from 0 to 1 takes about 0.17 s.
		float timeScale = 6f;
		float amount = sprite.fillAmount;

		disposable = Observable.EveryUpdate ().Subscribe (v => {
			if(toggle.value == true) {
				amount += Time.deltaTime * timeScale; 
			} else {
				amount -= Time.deltaTime * timeScale; 
			}

			if(toggle.value == true) {
				if(1f <= amount){
					amount = 1f;

					disposable.Dispose();
					disposable = null;
				}
			} else {
				if(0f >= amount){
					amount = 0f;

					disposable.Dispose();
					disposable = null;
				}
			}

			sprite.fillAmount = amount;
		}).AddTo(this);

		if (null != label) {
			var tween = label.GetComponent<TweenColor>();
			if(null == tween) {
				tween = label.gameObject.AddComponent<TweenColor>();
			}
			tween.ResetToBeginning ();
			if(toggle.value == true) {
				tween.from = label.color;
				tween.to = Color.white;
			} else {
				tween.from = label.color;
				// When unchecked, the label fades to color, which is fully transparent by default.
				tween.to = color;
			}
			tween.duration = 0.15f;
			tween.PlayForward ();
		}
	}
}
