/*
 * Exposes a UserData object as UniRx reactive properties that other code can observe and change,
 * and writes every change back into the UserData. The constructor seeds each property in
 * SetUserData and only then subscribes. A ReactiveProperty pushes its current value to a new
 * subscriber, so each handler runs once at subscription with an unchanged value. Jewel, coin and
 * disc changes also play sounds, and a 0.25-second timer recharges discs from a stored timestamp.
 * All subscriptions are collected in one CompositeDisposable that OnDestroy clears.
 */
using System;
using UnityEngine;
using UniRx;

public class UserDataReactiveProperty
{
    /// <summary>
    /// The object every subscriber writes into; SetUserData replaces it.
    /// </summary>
    private UserData userData;
    
    /// <summary>
    /// Set to true by SetUserData and not stored in UserData.
    /// </summary>
    public ReactiveProperty<bool> rpUseFreeTrial;
    public ReactiveProperty<ulong> rpExp;
    public ReactiveProperty<ulong> rpJewel;
    public ReactiveProperty<ulong> rpCoin;
    public ReactiveProperty<ulong> rpDisc;
    public ReactiveProperty<ulong> rpSlotDownload;
    public ReactiveProperty<bool> rpRemoveAds;
    public ReactiveProperty<bool> rpSubscription;
    public ReactiveProperty<int> rpPurchaseJewelCount;

    public ReactiveProperty<bool> rpEnableLong;
    public ReactiveProperty<bool> rpEnableSlide;
    public ReactiveProperty<bool> rpEnableDouble;
    public ReactiveProperty<bool> rpEnableRepeat;
    public ReactiveProperty<bool> rpEnableSpin;
    public ReactiveProperty<float> rpGameDifficult;

    public ReactiveProperty<long> rpPerfectStarCount;
    public ReactiveProperty<long> rpTotalStarCount;
    public ReactiveProperty<long> rpPlayGameCount;
    public ReactiveProperty<long> rpBestScore;
    public ReactiveProperty<long> rpDownloadMidiCount;
    public ReactiveProperty<long> rpTakeGiftboxCount;
    public ReactiveProperty<decimal> rpCumulativeScore;

    /// <summary>
    /// rpDiscChargeSecond is how far the current recharge has come, capped at one interval.
    /// rpDiscChargeTimeStamp marks when the charge in progress started, or 0 when the discs are
    /// full.
    /// </summary>
    public ReactiveProperty<long> rpDiscChargeSecond;
    public ReactiveProperty<long> rpDiscChargeTimeStamp;

    private bool isTTA;

    /// <summary>
    /// Collects every subscription, including the recharge timer, so they can be disposed together.
    /// </summary>
    private CompositeDisposable disposables = new CompositeDisposable();

    public UserDataReactiveProperty(UserData userData)
    {         
        this.isTTA = (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainForTTA") ? true : false;

        this.rpUseFreeTrial = new ReactiveProperty<bool>();
        this.rpExp = new ReactiveProperty<ulong>();
        this.rpJewel = new ReactiveProperty<ulong>();
        this.rpCoin = new ReactiveProperty<ulong>();
        this.rpDisc = new ReactiveProperty<ulong>();
        this.rpSlotDownload = new ReactiveProperty<ulong>();
        this.rpRemoveAds = new ReactiveProperty<bool>();
        this.rpSubscription = new ReactiveProperty<bool>();
        this.rpPurchaseJewelCount = new ReactiveProperty<int>();
        this.rpEnableLong = new ReactiveProperty<bool>();
        this.rpEnableSlide = new ReactiveProperty<bool>();
        this.rpEnableDouble = new ReactiveProperty<bool>();
        this.rpEnableRepeat = new ReactiveProperty<bool>();
        this.rpEnableSpin = new ReactiveProperty<bool>();
        this.rpGameDifficult = new ReactiveProperty<float>();
        this.rpPerfectStarCount = new ReactiveProperty<long>();
        this.rpTotalStarCount = new ReactiveProperty<long>();
        this.rpPlayGameCount = new ReactiveProperty<long>();
        this.rpBestScore = new ReactiveProperty<long>();
        this.rpDownloadMidiCount = new ReactiveProperty<long>();
        this.rpTakeGiftboxCount = new ReactiveProperty<long>();
        this.rpCumulativeScore = new ReactiveProperty<decimal>();

        this.rpDiscChargeSecond = new ReactiveProperty<long>();
        this.rpDiscChargeTimeStamp = new ReactiveProperty<long>();
        

        // set UserData
        SetUserData(userData);

        // Subscribe
        InitSubscribe();
    }

    public void SetUserData(UserData userData)
    {
        // userData is replaced before the properties change, so any notifications write back into
        // the new object. The values come from that same object, so the jewel, coin and disc
        // comparisons see no difference and no sound plays.
        this.userData = userData;

        this.rpUseFreeTrial.Value = true;
        // The obscured fields convert implicitly to the plain property types.
        this.rpExp.Value = this.userData.exp;
        this.rpJewel.Value = this.userData.jewel;
        this.rpCoin.Value = this.userData.coin;
        this.rpDisc.Value = this.userData.disc;
        this.rpSlotDownload.Value = this.userData.slotDownload;
        this.rpRemoveAds.Value = this.userData.removeAds;
        this.rpSubscription.Value = this.userData.subscription;
        this.rpPurchaseJewelCount.Value = this.userData.purchaseJewelCount;
        this.rpEnableLong.Value = this.userData.enableLong;
        this.rpEnableSlide.Value = this.userData.enableSlide;
        this.rpEnableDouble.Value = this.userData.enableDouble;
        this.rpEnableRepeat.Value = this.userData.enableRepeat;
        this.rpEnableSpin.Value = this.userData.enableSpin;
        this.rpGameDifficult.Value = this.userData.gameDifficult;
        this.rpPerfectStarCount.Value = this.userData.perfectStarCount;
        this.rpTotalStarCount.Value = this.userData.totalStarCount;
        this.rpPlayGameCount.Value = this.userData.playGameCount;
        this.rpBestScore.Value = this.userData.bestScore;
        this.rpDownloadMidiCount.Value = this.userData.downloadMidiCount;
        this.rpTakeGiftboxCount.Value = this.userData.takeGiftboxCount;
        this.rpCumulativeScore.Value = this.userData.cumulativeScore;

        // The timer recomputes the progress on its next tick.
        this.rpDiscChargeSecond.Value = 0;
        this.rpDiscChargeTimeStamp.Value = this.userData.discChargeTimeStamp;
    }

    private void InitSubscribe()
    {
        this.rpExp.Subscribe(v =>
        {
            this.userData.exp = v;
            // Keeps level in step with exp, since level in UserData is derived from it.
            this.userData.UpdateLevel();
        }).AddTo(disposables);

        this.rpJewel.Subscribe(v =>
        {
            // The comparison runs before the write-back, so a sound plays only for a real change,
            // not for the first push at subscription.
            if (this.userData.jewel != v)
            {
                AudioManager.Instance.PlayEffectSound(AudioManager.RES_TYPE.DIAMOND, 1f, 0.6f);
            }

            this.userData.jewel = v;
        }).AddTo(disposables);

        this.rpCoin.Subscribe(v =>
        {
            if (this.userData.coin != v)
            {
                AudioManager.Instance.PlayEffectSound(AudioManager.RES_TYPE.COIN, 1f, 0.6f);
            }

            this.userData.coin = v;
        }).AddTo(disposables);

        this.rpDisc.Subscribe(v =>
        {
            if (this.userData.disc != v)
            {
                // The disc sound is skipped while any TileRail exists in the scene, and the scene
                // is searched on every change.
                TileRail rail = UnityEngine.Object.FindObjectOfType<TileRail>();
                if (null == rail)
                {
                    AudioManager.Instance.PlayEffectSound(AudioManager.RES_TYPE.DISC, 1f, 0.6f);
                }
            }

            this.userData.disc = v;
        }).AddTo(disposables);

        this.rpSlotDownload.Subscribe(v =>
        {
            this.userData.slotDownload = v;
        }).AddTo(disposables);
        
        this.rpRemoveAds.Subscribe(v =>
        {
            this.userData.removeAds = v;
        }).AddTo(disposables);

        this.rpSubscription.Subscribe(v =>
        {
            this.userData.subscription = v;
        }).AddTo(disposables);

        this.rpPurchaseJewelCount.Subscribe(v =>
        {
            this.userData.purchaseJewelCount = v;
        }).AddTo(disposables);

        this.rpEnableLong.Subscribe(v =>
        {
            this.userData.enableLong = v;
        }).AddTo(disposables);

        this.rpEnableSlide.Subscribe(v =>
        {
            this.userData.enableSlide = v;
        }).AddTo(disposables);

        this.rpEnableDouble.Subscribe(v =>
        {
            this.userData.enableDouble = v;
        }).AddTo(disposables);
        
        this.rpEnableRepeat.Subscribe(v =>
        {
            this.userData.enableRepeat = v;
        }).AddTo(disposables);

        this.rpEnableSpin.Subscribe(v =>
        {
            this.userData.enableSpin = v;
        }).AddTo(disposables);        

        this.rpGameDifficult.Subscribe(v =>
        {
            this.userData.gameDifficult = v;
        }).AddTo(disposables);

        this.rpPerfectStarCount.Subscribe(v =>
        {
            this.userData.perfectStarCount = v;
        }).AddTo(disposables);

        this.rpTotalStarCount.Subscribe(v =>
        {
            this.userData.totalStarCount = v;
        }).AddTo(disposables);

        this.rpPlayGameCount.Subscribe(v =>
        {
            this.userData.playGameCount = v;
        }).AddTo(disposables);

        this.rpBestScore.Subscribe(v =>
        {
            this.userData.bestScore = v;
        }).AddTo(disposables);

        this.rpDownloadMidiCount.Subscribe(v =>
        {
            this.userData.downloadMidiCount = v;
        }).AddTo(disposables);

        this.rpTakeGiftboxCount.Subscribe(v =>
        {
            this.userData.takeGiftboxCount = v;
        }).AddTo(disposables);

        this.rpCumulativeScore.Subscribe(v =>
        {
            this.userData.cumulativeScore = v;
        }).AddTo(disposables);

        this.rpDiscChargeTimeStamp.Subscribe(v =>
        {
            this.userData.discChargeTimeStamp = v;
        }).AddTo(disposables);

        // Runs every 0.25 seconds until it is disposed.
        Observable.Interval(TimeSpan.FromSeconds(0.25f)).Subscribe(_ =>
        {
            if (this.userData.disc < GameConfig.CONST_MAX_COUNT_DISC_CHARGE)
            {
                // A stamp of 0 or less means no charge is in progress, so one starts now that the
                // discs are below the maximum.
                if (0 >= this.rpDiscChargeTimeStamp.Value)
                {
                    this.rpDiscChargeTimeStamp.Value = (long)Util.ConvertToUnixTimestamp(DateTime.Now);
                }

                long timeStampNow = (long)Util.ConvertToUnixTimestamp(DateTime.Now);
                long timeStampGapTotal = timeStampNow - this.rpDiscChargeTimeStamp.Value;
                
                // Integer division counts whole intervals. With an interval of 300, a stamp of
                // 1000 and a now of 1650, the gap is 650 and chargeCount is 2.
                long chargeCount = timeStampGapTotal / GameConfig.CONST_INTERVAL_DISC_CHARGE;
                if(0 < chargeCount)
                {
                    // The disc count is capped at the maximum, and the stamp moves on by whole
                    // intervals only, so the leftover 50 counts toward the next charge. This write
                    // also goes through the rpDisc subscriber and its sound.
                    this.rpDisc.Value = System.Math.Min(GameConfig.CONST_MAX_COUNT_DISC_CHARGE, this.rpDisc.Value + (ulong)chargeCount);
                    this.rpDiscChargeTimeStamp.Value += chargeCount * GameConfig.CONST_INTERVAL_DISC_CHARGE;
                }

                // Uses the gap measured before the stamp moved, so on a tick that grants a charge
                // it reads a full interval (300 in the example) and falls back on the next tick.
                this.rpDiscChargeSecond.Value = System.Math.Min(timeStampGapTotal, GameConfig.CONST_INTERVAL_DISC_CHARGE);
            }
            else
            {
                // At or above the maximum, the stamp and the progress are zeroed, so the next drop
                // below the maximum starts a fresh interval.
                if (0 != this.rpDiscChargeTimeStamp.Value)
                {
                    this.rpDiscChargeTimeStamp.Value = 0;
                }

                if (0 != this.rpDiscChargeSecond.Value)
                {
                    this.rpDiscChargeSecond.Value = 0;
                }
            }
        }).AddTo(disposables);
    }

    private void OnDestroy()
    {
        // Clear disposes every collected subscription, which stops the write-backs and the
        // recharge timer.
        this.disposables.Clear();
    }
}
