/*
 * Drives the in-game top HUD. Pooled coins and gift boxes fly from a point on screen to the coin
 * icon, and each arrival bumps a reactive counter whose subscriber refreshes a label and pulses
 * it. Start loads both prefabs, sets up the pools and creates the counters, so MakeBonusCoin,
 * MakeGiftbox and the counter properties need Start to have run first. The Show methods swap which
 * HUD widget is visible, play its tweens and, after a UniRx timer, switch back and invoke an
 * optional callback.
 */
using System;
using UnityEngine;
using UniRx;

public class GameTopLayer : MonoBehaviour {
	public GameObject coinPool;

	public UIWidget widgetScoreAnchor;
	public UIWidget widgetStarsAnchor;
	public UIWidget widgetBonusTimeAnchor;
	public UIWidget widgetCoinAnchor;
	public UISprite spriteCoin;
	public UILabel labelCoin;
	public UIWidget widgetGiftboxAnchor;
	public UILabel labelGiftbox;
	public UIWidget widgetEndlessTilesAnchor;

	public UISprite[] spriteStars;
	public UILabel labelStartsNum;

	/// <summary>
	/// Resources.Load returns null for a missing prefab, and the create callbacks then hand null to
	/// the pool.
	/// </summary>
	private string bonusCoinPrefabPath = "Prefabs/BonusCoin";
	private string giftboxPrefabPath = "Prefabs/Giftbox";

	MemoryPool memoryPoolBonusCoin;
	MemoryPool memoryPoolGiftbox;

	private ReactiveProperty<ulong> rpBonusCoin;
	public ReactiveProperty<ulong> BonusCoinRP {
		get {
			return rpBonusCoin;
		}
	}
	private ReactiveProperty<int> rpGiftbox;
	public ReactiveProperty<int> GiftboxRP {
		get {
			return rpGiftbox;
		}
	}

	// Use this for initialization
	void Start () {
		GameObject prefabBonusCoin = Resources.Load (bonusCoinPrefabPath) as GameObject;
		memoryPoolBonusCoin = new MemoryPool ();
		memoryPoolBonusCoin.PrefabObject = prefabBonusCoin;
		// Create receives 20 here and 5 for gift boxes, plus the callbacks that make and park
		// pooled objects.
		memoryPoolBonusCoin.Create (20, OnCreateCoinObject, OnRemoveCoinObject);

		GameObject prefabGiftbox = Resources.Load (giftboxPrefabPath) as GameObject;
		memoryPoolGiftbox = new MemoryPool ();
		memoryPoolGiftbox.PrefabObject = prefabGiftbox;
		memoryPoolGiftbox.Create (5, OnCreateGiftboxObject, OnRemoveGiftboxObject);

		InitReactiveProperty ();
	}
	
	void OnDestroy() {
	}

	/// <summary>
	/// A ReactiveProperty pushes its current value to a new subscriber at once, so each subscriber
	/// first sees 0. The 0 guard keeps that first emission from touching the label, sound or pulse.
	/// AddTo(this) ends the subscriptions when this object is destroyed.
	/// </summary>
	void InitReactiveProperty() {
		rpBonusCoin = new ReactiveProperty<ulong> (0);
		rpBonusCoin
			.Subscribe (value => {
				if(0 >= value) {
					return;
				}
				labelCoin.text = value.ToString("N0");

				// Restarting the tween from the beginning makes every arrival pulse the counter,
				// even if the last pulse is still playing.
				var tween = widgetCoinAnchor.GetComponent<TweenScale>();
				tween.ResetToBeginning();
				tween.PlayForward();

			})
			.AddTo (this);

		rpGiftbox = new ReactiveProperty<int> (0);
		rpGiftbox
			.Subscribe (value => {
				if(0 >= value) {
					return;
				}
				labelGiftbox.text = value.ToString("N0");

				Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.TAKE_GIFTBOX, 1f, 0.6f);

				var tween = widgetGiftboxAnchor.GetComponent<TweenScale>();
				tween.ResetToBeginning();
				tween.PlayForward();

			})
			.AddTo (this);
	}

	/// <summary>
	/// The pool calls this to build an item; it returns null when the pool has no prefab.
	/// </summary>
	private GameObject OnCreateCoinObject(MemoryPool memoryPool) {
		GameObject itemObject = null;
		if (null != memoryPool.PrefabObject) {
			itemObject = Instantiate (memoryPool.PrefabObject);
			itemObject.transform.parent = coinPool.transform;
			itemObject.SetActive (true);
		}

		return itemObject;
	}
	
	/// <summary>
	/// The pool calls this when an item is returned. It moves the item back under coinPool, out of
	/// the HUD where the Make methods placed it, and hides it until reuse.
	/// </summary>
	private void OnRemoveCoinObject(MemoryPool memoryPool, GameObject gameObject) {
		gameObject.transform.parent = coinPool.transform;
		gameObject.SetActive (false);
	}

	private GameObject OnCreateGiftboxObject(MemoryPool memoryPool) {
		GameObject itemObject = null;
		if (null != memoryPool.PrefabObject) {
			itemObject = Instantiate (memoryPool.PrefabObject);
			itemObject.transform.parent = coinPool.transform;
			itemObject.SetActive (true);
		}
		
		return itemObject;
	}
	
	private void OnRemoveGiftboxObject(MemoryPool memoryPool, GameObject gameObject) {
		gameObject.transform.parent = coinPool.transform;
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Flies a pooled coin from startTransform to the coin icon over 1 s: 0.3 s straight up 100
	/// units, then 0.7 s to the icon, while shrinking to half size. Points are converted to this
	/// object's local space because the item is reparented here.
	/// </summary>
	public GameObject MakeBonusCoin(Transform startTransform, int coinAmount) {
		GameObject itemObject = memoryPoolBonusCoin.NewItem();
		itemObject.SetActive(true);

		var start = this.transform.InverseTransformPoint(startTransform.position);
		var mid = start;
		mid.y += 100f;
		var end = this.transform.InverseTransformPoint(spriteCoin.transform.position);

		var itemTransform = itemObject.transform;
		// Reparenting must come before setting the local position, rotation and scale so the
		// converted start point is correct. The layer is copied so the coin renders with the HUD.
		itemTransform.parent = this.transform;
		itemTransform.localPosition = start;
		itemTransform.localRotation = Quaternion.identity;
		itemTransform.localScale = Vector3.one;
		itemObject.layer = this.gameObject.layer;

		var tpos = itemObject.GetComponent<TweenPosition> ();
		tpos.ResetToBeginning ();
		tpos.from = start;
		tpos.to = mid;
		tpos.duration = 0.3f;
		// The second leg is chained from the first leg's finish handler and reuses the same
		// TweenPosition. SetOnFinished sets a new handler, so the first-leg handler does not run
		// again.
		tpos.SetOnFinished (new EventDelegate(() => {
			tpos.ResetToBeginning();
			tpos.from = mid;
			tpos.to = end;
			tpos.duration = 0.7f;
			tpos.SetOnFinished(new EventDelegate(() => {
				// The counter only rises once the item is back in the pool, which triggers the
				// label update and pulse.
				memoryPoolBonusCoin.RemoveItem(itemObject);
				rpBonusCoin.Value++;
			}));
			tpos.PlayForward();
		}));
		tpos.PlayForward ();

		var tsca = itemObject.GetComponent<TweenScale> ();
		tsca.ResetToBeginning ();
		tsca.from = new Vector3(1f, 1f, 1f);
		tsca.to = new Vector3(0.5f, 0.5f, 1f);
		tsca.duration = 1f;
		tsca.PlayForward ();

		return itemObject;
	}
	
	/// <summary>
	/// Uses the same two-leg flight as MakeBonusCoin and also ends at the coin icon, but scales
	/// from 0.8 to 0.4 and increments the gift box counter. It switches the HUD to the gift box
	/// widget right away, so the widget shows while the box is still in flight.
	/// </summary>
	public GameObject MakeGiftbox(Transform startTransform) {
		GameObject itemObject = memoryPoolGiftbox.NewItem();
		itemObject.SetActive(true);
		
		var start = this.transform.InverseTransformPoint(startTransform.position);
		var mid = start;
		mid.y += 100f;
		var end = this.transform.InverseTransformPoint(spriteCoin.transform.position);
		
		var itemTransform = itemObject.transform;
		itemTransform.parent = this.transform;
		itemTransform.localPosition = start;
		itemTransform.localRotation = Quaternion.identity;
		itemTransform.localScale = Vector3.one;
		itemObject.layer = this.gameObject.layer;
		
		var tpos = itemObject.GetComponent<TweenPosition> ();
		tpos.ResetToBeginning ();
		tpos.from = start;
		tpos.to = mid;
		tpos.duration = 0.3f;
		tpos.SetOnFinished (new EventDelegate(() => {
			tpos.ResetToBeginning();
			tpos.from = mid;
			tpos.to = end;
			tpos.duration = 0.7f;
			tpos.SetOnFinished(new EventDelegate(() => {
				memoryPoolGiftbox.RemoveItem(itemObject);
				rpGiftbox.Value++;
			}));
			tpos.PlayForward();
		}));
		tpos.PlayForward ();
		
		var tsca = itemObject.GetComponent<TweenScale> ();
		tsca.ResetToBeginning ();
		tsca.from = new Vector3(0.8f, 0.8f, 1f);
		tsca.to = new Vector3(0.4f, 0.4f, 1f);
		tsca.duration = 1f;
		tsca.PlayForward ();

		ShowGiftbox (() => {});

		return itemObject;
	}

	public void ShowScore() {
		widgetScoreAnchor.gameObject.SetActive (true);
		widgetStarsAnchor.gameObject.SetActive (false);
		widgetBonusTimeAnchor.gameObject.SetActive (false);
		widgetCoinAnchor.gameObject.SetActive (false);
		widgetGiftboxAnchor.gameObject.SetActive(false);
		widgetEndlessTilesAnchor.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Shows 1 to 5 stars as staggered sprites, or a count label for more. After waitingTime it
	/// returns to the score and calls onCallback. A starCount of 0 or less returns at once without
	/// calling onCallback.
	/// </summary>
	public void ShowStars(int starCount, OnCallback onCallback = null) {
		if (0 >= starCount) {
			return;
		}
		widgetScoreAnchor.gameObject.SetActive (false);
		widgetStarsAnchor.gameObject.SetActive (true);
		
		float waitingTime = 1f;
		if (5 >= starCount) {
			if(null != labelStartsNum) {
				labelStartsNum.gameObject.SetActive(false);
			}
			for(int i = 0; i < spriteStars.Length; i++) {
				var sprite = spriteStars[i];
				if(i < starCount) {
					sprite.enabled = true;
				} else {
					sprite.enabled = false;
					continue;
				}
				
				var tsca = sprite.GetComponent<TweenScale> ();
				var talp = sprite.GetComponent<TweenAlpha> ();
				
				tsca.ResetToBeginning ();
				tsca.delay = i * 0.1f;
				tsca.PlayForward ();
				
				talp.ResetToBeginning ();
				talp.delay = i * 0.1f;
				talp.PlayForward ();
			}
			// The wait covers the last star's delay plus 1 s, so 3 stars give 1 + 2 × 0.1 = 1.2 s.
			// The left anchor moves 130 units left per extra star, so 3 stars give -260.
			waitingTime = 1 + (starCount - 1) * 0.1f;
			widgetStarsAnchor.leftAnchor.absolute = (starCount - 1) * -130;
			widgetStarsAnchor.UpdateAnchors ();
		} else {
			if(null != labelStartsNum) {
				for(int i = 0; i < spriteStars.Length; i++) {
					spriteStars[i].enabled = false;
				}
				if(null != labelStartsNum) {
					labelStartsNum.gameObject.SetActive(true);
				}
				labelStartsNum.text = "X " + starCount.ToString ();
				
				var tsca = labelStartsNum.GetComponent<TweenScale> ();
				var talp = labelStartsNum.GetComponent<TweenAlpha> ();
				
				tsca.ResetToBeginning ();
				tsca.PlayForward ();
				
				talp.ResetToBeginning ();
				talp.PlayForward ();
				widgetStarsAnchor.leftAnchor.absolute = 0;
				widgetStarsAnchor.UpdateAnchors ();
			}
		}

		Observable.Timer (TimeSpan.FromSeconds (waitingTime))
			.Subscribe (_ => {
				widgetStarsAnchor.gameObject.SetActive (false);
				widgetScoreAnchor.gameObject.SetActive (true);

				if(null != onCallback) {
					onCallback();
				}
			})
			.AddTo (this);

		Singleton<AudioManager>.Instance.PlayEffectSound (AudioManager.RES_TYPE.STAR, 1f, 1f);
	}

	/// <summary>
	/// After 0.5 s this swaps the score for the bonus time banner. One second later it swaps the
	/// banner for the coin counter and calls onCallback, 1.5 s in all. The coin counter stays
	/// visible until ShowScore or ShowEndlessTiles hides it.
	/// </summary>
	public void ShowBonusTime(OnCallback onCallback) {
		Observable.Timer (TimeSpan.FromSeconds (0.5))
			.Subscribe (_ => {
				widgetScoreAnchor.gameObject.SetActive (false);
				widgetBonusTimeAnchor.gameObject.SetActive (true);
				
				var tsca = widgetBonusTimeAnchor.GetComponent<TweenScale> ();
				var talp = widgetBonusTimeAnchor.GetComponent<TweenAlpha> ();
				tsca.ResetToBeginning ();
				tsca.PlayForward ();
				talp.ResetToBeginning ();
				talp.PlayForward ();
				
				Observable.Timer (TimeSpan.FromSeconds (1))
					.Subscribe (x => {
						widgetBonusTimeAnchor.gameObject.SetActive (false);
						widgetCoinAnchor.gameObject.SetActive (true);

						if(null != onCallback) {
							onCallback();
						}
					})
					.AddTo(this);
			})
			.AddTo (this);
	}

	/// <summary>
	/// Each call starts its own 1.5 s timer, and the first timer to fire switches back to the
	/// score.
	/// </summary>
	public void ShowGiftbox(OnCallback onCallback) {
		widgetScoreAnchor.gameObject.SetActive (false);
		widgetGiftboxAnchor.gameObject.SetActive (true);
		
		var tsca = widgetGiftboxAnchor.GetComponent<TweenScale> ();
		tsca.ResetToBeginning ();
		tsca.PlayForward ();

		Observable.Timer (TimeSpan.FromSeconds (1.5))
			.Subscribe (_ => {
				widgetGiftboxAnchor.gameObject.SetActive (false);
				widgetScoreAnchor.gameObject.SetActive (true);
				
				if(null != onCallback) {
					onCallback();
				}
			})
			.AddTo (this);
	}
	
	/// <summary>
	/// Does nothing while the banner is already active, so repeated calls start no extra timers.
	/// Otherwise it replaces the coin counter for 2 s, then shows the score and calls onCallback.
	/// </summary>
	public void ShowEndlessTiles(OnCallback onCallback = null) {
		if (widgetEndlessTilesAnchor.gameObject.activeSelf == true) {
			return;
		}
		widgetCoinAnchor.gameObject.SetActive (false);
		widgetEndlessTilesAnchor.gameObject.SetActive (true);
		
		var tsca = widgetEndlessTilesAnchor.GetComponent<TweenScale> ();
		var talp = widgetEndlessTilesAnchor.GetComponent<TweenAlpha> ();
		tsca.ResetToBeginning ();
		tsca.PlayForward ();
		talp.ResetToBeginning ();
		talp.PlayForward ();
		
		Observable.Timer (TimeSpan.FromSeconds (2))
			.Subscribe (_ => {
				widgetEndlessTilesAnchor.gameObject.SetActive (false);
				widgetScoreAnchor.gameObject.SetActive (true);
				
				if(null != onCallback) {
					onCallback();
				}
			})
			.AddTo (this);
	}
	
	public delegate void OnCallback();
}
