using UnityEngine;

#if RENEWAL_10_1
using DG.Tweening;
#endif

public class TunesPianoBasePopup : BasePopup
{
	public static bool enableBackKeyClose = true;

	public override void Start()
	{
		GameObject objPanelPopup = GameObject.Find("PanelPopup");

		Transform tfBackground = transform.Find("BG");
		UISprite sprBG = (null != tfBackground) ? tfBackground.GetComponent<UISprite>() : null;

		if((null != sprBG) && (null != objPanelPopup))
		{
			Transform tfPanelPopup = objPanelPopup.transform;

			sprBG.SetAnchor(tfPanelPopup);
			sprBG.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

			if((null != tfBackground) && (transform.parent == objPanelPopup.transform))
			{
				UIPanel panelParent = objPanelPopup.GetComponent<UIPanel>();
				Vector4 vecClipRegion = panelParent.baseClipRegion;
				transform.localPosition = new Vector3(vecClipRegion.x, vecClipRegion.y, 0.0f);
			}
		}

		UIButton btn = (null != tfBackground) ? tfBackground.GetComponent<UIButton>() : null;
		if (null != btn)
		{
			btn.tweenTarget = null;
		}

		UIPanel panelThis = GetComponent<UIPanel>();
		if (null != panelThis)
		{
			int iDepthThis = panelThis.depth;
			int iDepthChanged = iDepthThis;

			TunesPianoBasePopup[] popups = GameObject.FindObjectsOfType<TunesPianoBasePopup>();
			foreach (TunesPianoBasePopup popup in popups)
			{
				if (this == popup)
				{
					continue;
				}

				UIPanel[] childrenPanel = popup.GetComponentsInChildren<UIPanel>();
				if (null == childrenPanel || 0 >= childrenPanel.Length)
				{
					continue;
				}

				foreach (UIPanel childPanel in childrenPanel)
				{
					if (panelThis == childPanel)
					{
						break;
					}

					if (childPanel.name.Contains("PanelToast") || childPanel.name.Contains("PanelBanner")
						|| childPanel.name.Contains("PanelTutorial") || childPanel.name.Contains("PanelTransition")
						|| childPanel.name.Contains("IndicatorPopup"))
					{
						continue;
					}

					if (iDepthChanged <= childPanel.depth)
					{
						iDepthChanged = childPanel.depth + 1;
					}
				}
			}

			int iChangeAmount = iDepthChanged - iDepthThis;
			if (0 < iChangeAmount)
			{
				panelThis.depth = iDepthChanged;

				UIPanel[] myPanels = panelThis.GetComponentsInChildren<UIPanel>();
				if (null != myPanels && 0 < myPanels.Length)
				{
					foreach (UIPanel panel in myPanels)
					{
						if (panelThis == panel)
						{
							continue;
						}
						panel.depth += iChangeAmount;
					}
				}
			}
		}
	}

	protected override void Update()
	{
		if (true == enableBackKeyClose
			&& Input.GetKeyDown(KeyCode.Escape))
		{
			int count = listBasePopup.Count;

			if (0 < count && this == listBasePopup[count-1])
			{
				// 최상위 팝업만 닫기
				Transform closeButton = transform.Find("ButtonClose");
				if (null != closeButton)
				{
					closeButton.gameObject.SendMessage("OnClick");
				}
				else
				{
					Invoke("ClosePopup", appearDuration);
				}
			}
		}
	}
}
