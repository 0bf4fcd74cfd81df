using UnityEngine;
using System.Collections.Generic;

#if RENEWAL_10_1
using DG.Tweening;
#endif

public class SubscriptionInfoPopup : TunesPianoBasePopup
{
	public UIScrollView		scrollView;

	public UILabel			labelSubscriptionText;

	public string			priceSubscription = "$2.99";

	public override void Start()
	{
		base.Start();

		List<IapManager.PurchaseItem> listIAPItems = Singleton<IapManager>.Instance.ListDiamondItems;
		IapManager.PurchaseItem iapItem = listIAPItems.Find(delegate(IapManager.PurchaseItem data)
		{
			return data.type == IapManager.IAP_TYPE.SUBCRIPTION;
		});

		if(null != iapItem)
		{
			priceSubscription = iapItem.iapPrice;
		}

		UpdateUI();
	}

	private void OnDestroy()
	{

	}

	public void OnClose()
	{
		ClosePopup();
	}

	private void UpdateUI()
	{
		labelSubscriptionText.text = string.Format(Localization.Get("message_subscription_popup"), priceSubscription);
	}
}
