/*
 * Picks one of two menu layouts from the height of the PanelUI panel and toggles a new-achievement
 * badge from the achievement manager's reactive flag. The layout is picked in Start and again
 * after each widget resize.
 */
using UnityEngine;
using UniRx;

public class PopupMenuWidget : MonoBehaviour
{
	public GameObject objectType1;
	public GameObject objectType2;
	public UISprite spriteNewAchievement;

	void Start ()
	{
		UpdateUI();

		UIWidget widget = GetComponent<UIWidget>();
		if (null != widget) {
			widget.onChange = new UIWidget.OnDimensionsChanged(OnWidgetDimensionsChanged);
		}
	}

	void OnBroadcastInitGameManager()
	{
		Singleton<AchieveManager>.Instance.rpExistCompleteAchieveItem.Subscribe((bool isExist) => {
			if (null != spriteNewAchievement) {
				spriteNewAchievement.gameObject.SetActive(isExist);
			}
		}).AddTo(this);
		spriteNewAchievement.gameObject.SetActive(Singleton<AchieveManager>.Instance.rpExistCompleteAchieveItem.Value);
	}

	public void UpdateUI()
	{
		UIPanel panelUI = GameObject.Find("PanelUI").GetComponent<UIPanel>();
		if (null != panelUI) {
			// A panel taller than 920 gets the first layout; a height of exactly 920 or less gets
			// the second.
			if (920 < panelUI.height) {
				objectType1.SetActive(true);
				objectType2.SetActive(false);
			} else {
				objectType1.SetActive(false);
				objectType2.SetActive(true);
			}
		}
	}

	void OnWidgetDimensionsChanged()
	{
		// Runs the layout pick 0.1 seconds later through Invoke by method name, rather than inside
		// the resize callback.
		Invoke("UpdateUI", 0.1f);
	}
}
