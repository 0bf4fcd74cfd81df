/*
 * Drives the top status bar: jewel, coin and disc counters, level and experience bar, disc
 * recharge timer and premium badge, all fed by reactive properties on the game manager's user
 * data. Once the game manager is initialised, each property is subscribed, and the subscriptions
 * end with this object. Experience changes count up over one second on a per-frame observable that
 * this class disposes itself. A pool of bonus coins flies coins to the coin icon, and each landing
 * adds its amount to the coin total.
 */
using UnityEngine;
using UniRx;

public class TopWidget : MonoBehaviour
{
	/// <summary>
	/// Set in Start and cleared in OnDestroy, so Instance is null before Start and after
	/// destruction.
	/// </summary>
	static TopWidget instance = null;
	public static TopWidget Instance{ get { return instance; } }

	public UILabel labelLevel;
	public UISprite spriteCoin;
	public DigitLabelAnimator labelAnimatorJewel;
	public DigitLabelAnimator labelAnimatorCoin;
	public DigitLabelAnimator labelAnimatorDisc;
	public UISlider sliderExp;
	public TweenRotation tweenDiscIcon;
	public UILabel labelDiscChargeTime;
	public UISlider sliderDiscCharge;
	public UISprite spritePremium;
	public GameObject bonusCoinPool;

	MemoryPool memoryPoolBonusCoin;
	string bonusCoinPrefabPath = "Prefabs/BonusCoin";
	/// <summary>
	/// These print fields hold the level and experience currently shown, which trail the real
	/// values while the count-up runs.
	/// </summary>
	int printLevel = 0;
	ulong printExpStartValue = 0;
	ulong printExpEndValue = 0;
	ulong printExpValue = 0;
	float timeAnimateExp = 0;
	float updateInterval = 1f;
	System.IDisposable disposableIntervalExp = null;

	void Start ()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (null != disposableIntervalExp) {
			disposableIntervalExp.Dispose();
			disposableIntervalExp = null;
		}

		instance = null;
	}

	/// <summary>
	/// Counters first jump to the current values without animation. The subscriptions then animate
	/// later changes.
	/// </summary>
	void InitReactiveProperty()
	{
		if (null != labelAnimatorJewel) {
			labelAnimatorJewel.ResetValue((long)Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value);
		}
		if (null != labelAnimatorCoin) {
			labelAnimatorCoin.ResetValue((long)Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value);
		}
		if (null != labelAnimatorDisc) {
			labelAnimatorDisc.ResetValue((long)Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value);
		}

		Singleton<GameManager>.Instance.UserDataRP.rpJewel.Subscribe((ulong v) => {
			if (null != labelAnimatorJewel) {
				labelAnimatorJewel.SetValue((long)v, null);
			}
		}).AddTo(this);
		Singleton<GameManager>.Instance.UserDataRP.rpCoin.Subscribe((ulong v) => {
			if (null != labelAnimatorCoin) {
				labelAnimatorCoin.SetValue((long)v, null);
			}
		}).AddTo(this);
		Singleton<GameManager>.Instance.UserDataRP.rpDisc.Subscribe((ulong v) => {
			if (null != labelAnimatorDisc) {
				labelAnimatorDisc.SetValue((long)v, null);
			}

			if (null != tweenDiscIcon) {
				tweenDiscIcon.ResetToBeginning();
				tweenDiscIcon.PlayForward();
			}
		}).AddTo(this);
		Singleton<GameManager>.Instance.UserDataRP.rpExp.Subscribe((ulong v) => {
			AnimateIncExp(v);
		}).AddTo(this);
		Singleton<GameManager>.Instance.UserDataRP.rpDiscChargeSecond.Subscribe((long v) => {
			// The timer only shows while discs are below the maximum. At the cap, the label is
			// hidden and the slider is emptied.
			if (GameConfig.CONST_MAX_COUNT_DISC_CHARGE > Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value) {
				if (null != labelDiscChargeTime && null != sliderDiscCharge) {
					labelDiscChargeTime.gameObject.SetActive(true);
					// With an interval of 300 and v = 75, the slider reads 0.25 and the label
					// shows the 225 seconds left as 03:45.
					sliderDiscCharge.value = v * 1f / GameConfig.CONST_INTERVAL_DISC_CHARGE;
					long fullTimer = System.Math.Max(GameConfig.CONST_INTERVAL_DISC_CHARGE - v, 0L);
					long minute = fullTimer / 60;
					long second = fullTimer % 60;
					labelDiscChargeTime.text = string.Format("{0}:{1}", minute.ToString("00"), second.ToString("00"));
				}
			} else {
				if (null != labelDiscChargeTime) {
					labelDiscChargeTime.gameObject.SetActive(false);
				}
				if (null != sliderDiscCharge) {
					sliderDiscCharge.value = 0;
				}
			}
		}).AddTo(this);
		Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe((bool v) => {
			if (null != spritePremium) {
				if (false == v) {
					spritePremium.gameObject.SetActive(false);
				} else {
					spritePremium.gameObject.SetActive(true);

					// Switching premium on tops discs up to the maximum. That disc change also
					// passes through the rpDisc subscription above.
					if (GameConfig.CONST_MAX_COUNT_DISC_CHARGE > Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value) {
						Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value = GameConfig.CONST_MAX_COUNT_DISC_CHARGE;
						labelDiscChargeTime.gameObject.SetActive(false);
						sliderDiscCharge.value = 0;
					}
				}
			}
		}).AddTo(this);
	}

	/// <summary>
	/// The subscriptions and the coin pool are only created here, so MakeBonusCoin depends on this
	/// having run.
	/// </summary>
	void OnBroadcastInitGameManager()
	{
		InitReactiveProperty();
		InitBonusCoin();
	}

	void InitBonusCoin()
	{
		GameObject prefabObject = Resources.Load(bonusCoinPrefabPath) as GameObject;
		memoryPoolBonusCoin = new MemoryPool();
		memoryPoolBonusCoin.PrefabObject = prefabObject;
		// Creates the pool with 20 objects, using the two callbacks below to build and return
		// coins.
		memoryPoolBonusCoin.Create(20, OnCreateCoinObject, OnRemoveCoinObject);
	}

	GameObject OnCreateCoinObject(MemoryPool memoryPool)
	{
		GameObject coinObject = null;
		if (null != memoryPool.PrefabObject) {
			coinObject = Instantiate(memoryPool.PrefabObject) as GameObject;
			coinObject.transform.parent = bonusCoinPool.transform;
			coinObject.SetActive(true);
		}

		return coinObject;
	}

	void OnRemoveCoinObject(MemoryPool memoryPool, GameObject coinObject)
	{
		coinObject.transform.parent = bonusCoinPool.transform;
		coinObject.SetActive(false);
	}

	/// <summary>
	/// Takes a pooled coin, reparents it under startTransform, and tweens its position and scale
	/// over 0.5 seconds.
	/// </summary>
	public GameObject MakeBonusCoin(Transform startTransform, Vector3 vtOffset, int coinAmount)
	{
		GameObject coinObject = memoryPoolBonusCoin.NewItem();
		coinObject.SetActive(true);

		Vector3 vtStart = startTransform.localPosition + vtOffset;
		Vector3 vtMiddle = vtStart;
		vtMiddle.y += 100;
		// The coin icon's world position is converted into startTransform's local space, because
		// the tween moves the coin's local position under that parent.
		Vector3 vtEnd = startTransform.InverseTransformPoint(spriteCoin.transform.position);
		Transform trans = coinObject.transform;
		trans.parent = startTransform;
		trans.localPosition = vtStart;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;
		coinObject.layer = this.gameObject.layer;
		TweenPosition tweenPosition = coinObject.GetComponent<TweenPosition>();
		tweenPosition.ResetToBeginning();
		tweenPosition.from = vtMiddle;
		tweenPosition.to = vtEnd;
		tweenPosition.duration = 0.5f;
		// The coin goes back to the pool and the coins are credited only when the flight finishes.
		tweenPosition.SetOnFinished(new EventDelegate(() => {
			memoryPoolBonusCoin.RemoveItem(coinObject);
			Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value += (ulong)coinAmount;
		}));
		tweenPosition.PlayForward();

		TweenScale tweenScale = coinObject.GetComponent<TweenScale>();
		tweenScale.ResetToBeginning();
		tweenScale.from = new Vector3(1f, 1f, 1f);
		tweenScale.to = new Vector3(0.5f, 0.5f, 1f);
		tweenScale.duration = 0.5f;
		tweenScale.PlayForward();

		return coinObject;
	}

	void AnimateIncExp(ulong exp)
	{
		// Each call restarts the count from the value currently shown, so an interrupted animation
		// continues from where it stopped.
		timeAnimateExp = 0;
		printExpStartValue = printExpValue;
		printExpEndValue = exp;
		if (printExpStartValue == printExpEndValue) {
			return;
		}

		// Disposes any running count-up so that only one per-frame subscription updates the bar.
		if (null != disposableIntervalExp) {
			disposableIntervalExp.Dispose();
			disposableIntervalExp = null;
		}

		disposableIntervalExp = Observable.EveryUpdate().Subscribe((long v) => {
			timeAnimateExp = Mathf.Min(timeAnimateExp + Time.deltaTime, updateInterval);
			float ratio = timeAnimateExp / updateInterval;
			// While nothing has been shown yet (zero), the first update jumps straight to the
			// target.
			if (0 >= printExpValue) {
				ratio = 1;
			}
			ulong incExp = printExpEndValue - printExpStartValue;
			ulong printExp = printExpStartValue + (ulong)Mathf.RoundToInt((float)incExp * ratio);

			if (printExpValue != printExp) {
				printExpValue = printExp;
				// The level label is rewritten only when the shown experience crosses a level
				// boundary.
				int currentLevel = Singleton<GameManager>.Instance.UserData.GetLevel(printExpValue);
				if (printLevel != currentLevel) {
					printLevel = currentLevel;
					labelLevel.text = printLevel.ToString();
				}

				if (GameConfig.MAX_LEVEL <= printLevel) {
					sliderExp.value = 1;
					ratio = 1;
				} else {
					ulong currentLevelExp = Singleton<GameManager>.Instance.UserData.GetExp(printLevel);
					ulong nextLevelExp = Singleton<GameManager>.Instance.UserData.GetExp(printLevel + 1);
					// With level start 100, next level 250 and shown 160, the slider reads 60 /
					// 150 = 0.4.
					ulong computedExp = printExpValue - currentLevelExp;
					ulong computedTotalExp = nextLevelExp - currentLevelExp;
					sliderExp.value = (float)computedExp * 1f / (float)computedTotalExp;
				}
			}

			// The subscription ends once the full interval has elapsed or the maximum level is
			// reached.
			if (1f <= ratio) {
				disposableIntervalExp.Dispose();
				disposableIntervalExp = null;
			}
		});
	}
}
