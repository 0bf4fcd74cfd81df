using UnityEngine;

#if RENEWAL_10_1
using DG.Tweening;
#endif

public class SettingPopup : TunesPianoBasePopup
{
	public UIWidget widgetBox;

	public UILabel			labelVersion;

	public UIToggle			toggleAudio;

	public UIToggle			toggleBGM;

	public UIToggle			toggleSound;

	public UIButton			buttonLanguage;
	public UILabel			labelLanguage;

	public GameObject		languageSubPopup;
	
	public UIButton			buttonRemoveAds;
	public UIButton			buttonRestoreAds;

	public override void Start()
	{
		base.Start();

		if(null != labelVersion)
		{
			labelVersion.text = "v" + Application.version;
		}

		UpdateUI();
	}

	private void UpdateUI()
	{
		if (null != toggleAudio)
		{
			toggleAudio.value = Singleton<GameManager>.Instance.EnableMusic && Singleton<GameManager>.Instance.EnableSound;
		}

		if (null != toggleBGM)
		{
			toggleBGM.value = Singleton<GameManager>.Instance.EnableMusic;
		}

		if (null != toggleSound)
		{
			toggleSound.value = Singleton<GameManager>.Instance.EnableSound;
		}

		bool isPurchasedRemoveAds = Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value;
		bool isSubscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;

		if(null != buttonRemoveAds)
		{
			buttonRemoveAds.gameObject.SetActive((!isPurchasedRemoveAds && !isSubscription) ? true : false);
		}

		if(null != buttonRestoreAds)
		{
			buttonRestoreAds.gameObject.SetActive(false);
		}

		if ((null != buttonRemoveAds) && (null != buttonRestoreAds))
		{
			widgetBox.height = 685 - ((!buttonRemoveAds.gameObject.activeSelf) ? 80 : 0) - ((!buttonRestoreAds.gameObject.activeSelf) ? 80 : 0);
		}

		UpdateLanguage();
	}

	public void OnClose()
	{
		ClosePopup();
	}

	private void UpdateLanguage()
	{
		if(null != labelLanguage)
		{
			if (Singleton<GameManager>.Instance.LanguageCode == "auto")
			{
				labelLanguage.GetComponent<UILocalize>().key = "Auto";
			}
			else if (Singleton<GameManager>.Instance.LanguageCode == "en")
			{
				labelLanguage.GetComponent<UILocalize>().key = "English";
			}
			else if (Singleton<GameManager>.Instance.LanguageCode == "ko")
			{
				labelLanguage.GetComponent<UILocalize>().key = "Korean";
			}
			else if (Singleton<GameManager>.Instance.LanguageCode == "ja")
			{
				labelLanguage.GetComponent<UILocalize>().key = "Japaness";
			}
			else if (Singleton<GameManager>.Instance.LanguageCode == "zh")
			{
				labelLanguage.GetComponent<UILocalize>().key = "Chinese";
			}

			labelLanguage.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void SetLanguage(string languageCode)
	{
		Singleton<GameManager>.Instance.LanguageCode = languageCode;
		UpdateLanguage();
		Singleton<GameManager>.Instance.SetupLanguage();

		NGUITools.Broadcast("OnBroadChangeLanguage");
	}

	public void OnToggleAudio(UIToggle toggle)
	{
		if ((Singleton<GameManager>.Instance.EnableMusic == toggle.value)
		    && (Singleton<GameManager>.Instance.EnableSound == toggle.value))
		{
			return;
		}

		Singleton<GameManager>.Instance.EnableMusic = toggle.value;
		Singleton<GameManager>.Instance.EnableSound = toggle.value;
	}

	public void OnToggleBGM(UIToggle toggle)
	{
		if (Singleton<GameManager>.Instance.EnableMusic == toggle.value)
		{
			return;
		}

		Singleton<GameManager>.Instance.EnableMusic = toggle.value;
	}

	public void OnToggleSound(UIToggle toggle)
	{
		if (Singleton<GameManager>.Instance.EnableSound == toggle.value)
		{
			return;
		}

		Singleton<GameManager>.Instance.EnableSound = toggle.value;
	}

	public void OnClickLanguage()
	{
		languageSubPopup.SetActive(true);
	}

	public void OnLanguageSelectedAuto()
	{
		languageSubPopup.SetActive(false);

		SetLanguage("auto");
	}

	public void OnLanguageSelectedEnglish()
	{
		languageSubPopup.SetActive(false);

		SetLanguage("en");
	}

	public void OnLanguageSelectedKorean()
	{
		languageSubPopup.SetActive(false);

		SetLanguage("ko");
	}

	public void OnLanguageSelectedJapaness()
	{
		languageSubPopup.SetActive(false);

		SetLanguage("ja");
	}

	public void OnLanguageSelectedChinese()
	{
		languageSubPopup.SetActive(false);

		SetLanguage("zh");
	}

	public void OnClickRate()
	{
		string link = string.Format("market://details?id={0}", "com.veldaza.tunespiano");
		Application.OpenURL(link);
	}

	public void OnClickMoreGames()
	{
		string link = "https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID";
		Application.OpenURL(link);
	}

	public void OnClickPrivatePolish()
	{
		string link = "https://www.veldaza.com/private_policy";
		Application.OpenURL(link);
	}

	public void OnClickRemoveAds()
	{
		IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);

		Singleton<IapManager>.Instance.Purchase(Singleton<IapManager>.Instance.RemoveAdsItems, indicatorPopup.gameObject, OnPurchaseResult);
	}

	public void OnClickRestore()
	{
		IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);

		Singleton<IapManager>.Instance.Purchase(Singleton<IapManager>.Instance.RestoreAdsItems, indicatorPopup.gameObject, OnPurchaseResult);
	}

	private void OnPurchaseResult(string iapID, bool success)
	{
		if ((iapID == IapManager.IAP_REMOVE_ADS) && success)
		{
			UpdateUI();
		}
		else if((iapID == IapManager.IAP_RESTORE) && success)
		{
			UpdateUI();

			Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_purchase_restored"), new PopupManager.ButtonData[]
				{
					new PopupManager.ButtonData(
					Localization.Get("Ok"),
					null,
					null
				)
				},
				true
			);
		}
	}
}
