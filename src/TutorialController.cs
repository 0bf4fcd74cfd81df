/*
 * Shows tutorial pages as NGUI children and advances them through guided sequences when a page
 * closes. ShowTutorialPage maps a Page value to a prefab under Prefabs_Tutorial, instantiates it,
 * hands it the page, focus target and fade flag, and anchors it to its parent. OnCloseTutorialPage
 * opens the next page of the recommendation, game-ready or search sequence while the matching
 * UserData flag is false and sets that flag on the last page; OnSkipTutorialPage sets the flags
 * without showing more pages. Both destroy the closed page shortly after.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour
{
	/// <summary>
	/// Set by Awake and cleared by OnDestroy, so Instance is null before this component wakes and
	/// after it is destroyed; a second controller's Awake replaces the reference.
	/// </summary>
	private static TutorialController instance = null;

	/// <summary>
	/// Values from PageRecommand01 count up from 0 in declaration order; Unknown matches no branch
	/// in the methods below.
	/// </summary>
	public enum Page
	{
		Unknown = -1,
		PageRecommand01 = 0,
		PageRecommand02,
		PageRecommand03,
		PageRecommand04,
		PageGameReady01,
		PageGameReady02,
		PageGameReady03,
		PageGameReady04,
		PageGameReady05,
		PageGameReady06,
		PageRecent,
		PageFavorite,
		PageSearch01,
		PageSearch02,
		PageSearch03,
		PageCustom,
	}

	public static TutorialController Instance
	{
		get { return TutorialController.instance; }
	}
		
	void Awake (){
		instance = this;
	}
	
	void Start () {}
	
	// 객체 제거시 Singleton연결 삭제 대신 사용
	public void OnDestroy(){ instance = null; }
	
	// 게임매니저 초기화 완료 브로드캐스팅.
	private void OnBroadcastInitGameManager() {
	}

	public TutorialPage ShowTutorialPage(GameObject parentGameObject, Page page, 
			GameObject focusObject, bool fadeInAnimate)
	{
		// A null parent falls back to the scene object named PanelTutorial, which is how
		// OnCloseTutorialPage attaches each following page.
		if( null == parentGameObject ) {
			parentGameObject = GameObject.Find("PanelTutorial");
		}

		// Stays empty for Unknown or any value not listed; a null load result below returns null
		// without creating anything.
		string tutorialPagePath = string.Empty;
		if ( TutorialController.Page.PageRecommand01 == page ) { // 계이름
			tutorialPagePath = "Prefabs_Tutorial/TutorialPage01";
		}
		else if ( TutorialController.Page.PageRecommand02 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialPage02";
		}
		else if ( TutorialController.Page.PageRecommand03 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialPage03";
		}
		else if ( TutorialController.Page.PageRecommand04 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialPage04";
		}
		else if ( TutorialController.Page.PageGameReady01 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage01";
		}
		else if ( TutorialController.Page.PageGameReady02 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage02";
		}
		else if ( TutorialController.Page.PageGameReady03 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage03";
		}
		else if ( TutorialController.Page.PageGameReady04 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage04";
		}
		else if ( TutorialController.Page.PageGameReady05 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage05";
		}
		else if ( TutorialController.Page.PageGameReady06 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialGameReadyPage06";
		}
		else if ( TutorialController.Page.PageRecent == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialRecentPage";
		}
		else if ( TutorialController.Page.PageFavorite == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialFavoritePage";
		}
		else if ( TutorialController.Page.PageSearch01 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialSearchPage01";
		}
		else if ( TutorialController.Page.PageSearch02 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialSearchPage02";
		}
		else if ( TutorialController.Page.PageSearch03 == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialSearchPage03";
		}
		else if ( TutorialController.Page.PageCustom == page ) {
			tutorialPagePath = "Prefabs_Tutorial/TutorialCustomPage";
		}

		GameObject res = Resources.Load(tutorialPagePath, typeof(GameObject)) as GameObject;
		if( null == res ) {
			return null;
		}

		// AddChild places the instance under the parent before its TutorialPage fields are filled
		// in.
		GameObject instanceObject = NGUITools.AddChild(parentGameObject, res);
		Transform instanceTransform = instanceObject.transform;

		TutorialPage instanceTutorialPage = instanceTransform.GetComponent<TutorialPage>();
		instanceTutorialPage.page = page;
		instanceTutorialPage.focusObject = focusObject;
		instanceTutorialPage.fadeInAnimate = fadeInAnimate;

		// Fields are assigned before activation so they are already set when the object becomes
		// active.
		instanceTutorialPage.gameObject.SetActive (true);

		// Anchoring to the parent's transform with OnUpdate re-evaluates the widget's anchors
		// every frame; the immediate UpdateAnchors call applies them now.
		UIWidget widget = instanceTutorialPage.GetComponent<UIWidget> ();
		if (null != widget) {
			widget.SetAnchor (parentGameObject.transform);
			widget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
			widget.UpdateAnchors ();
		}

		return instanceTutorialPage;
	}

	public void OnCloseTutorialPage(TutorialPage tutorialPage)
	{
		// Each branch fires only while its section's UserData flag is false, so once a sequence is
		// finished, closing a page just destroys it. Recommendation runs 01 to 04 and game-ready
		// runs 01 to 06, each next page focused on a scene object found by name.
		if ( TutorialController.Page.PageRecommand01 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialRecommand ) {
			GameObject focusObject = GameObject.Find ("ToggleMusic");
			ShowTutorialPage (null, TutorialController.Page.PageRecommand02, focusObject, false);
		}
		else if ( TutorialController.Page.PageRecommand02 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialRecommand ) {
			GameObject focusObject = GameObject.Find ("MusicSubMenu");
			ShowTutorialPage (null, TutorialController.Page.PageRecommand03, focusObject, false);
		}
		else if ( TutorialController.Page.PageRecommand03 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialRecommand ) {
			GameObject focusObject = GameObject.Find ("ButtonReady");
			ShowTutorialPage (null, TutorialController.Page.PageRecommand04, focusObject, false);
		}
		else if ( TutorialController.Page.PageRecommand04 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialRecommand ) {
			// Closing the last recommendation page marks the sequence done, so later closes stop
			// chaining.
			Singleton<GameManager>.Instance.UserData.openTutorialRecommand = true;
		}
		else if ( TutorialController.Page.PageGameReady01 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			GameObject focusObject = GameObject.Find ("KeyConfigWidget");
			ShowTutorialPage (null, TutorialController.Page.PageGameReady02, focusObject, false);
		}
		else if ( TutorialController.Page.PageGameReady02 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			GameObject focusObject = GameObject.Find ("GameSpeedWidget");
			ShowTutorialPage (null, TutorialController.Page.PageGameReady03, focusObject, false);
		}
		else if ( TutorialController.Page.PageGameReady03 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			GameObject focusObject = GameObject.Find ("TileConfigWidget");
			ShowTutorialPage (null, TutorialController.Page.PageGameReady04, focusObject, false);
		}
		else if ( TutorialController.Page.PageGameReady04 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			GameObject focusObject = GameObject.Find ("RankScoreWidget");
			// If RankScoreWidget is not in the scene, page 05 is skipped and 04 leads straight to
			// 06 focused on ButtonGameStart.
			if( null != focusObject ) { // Single,Repeat에서만 보임
				ShowTutorialPage (null, TutorialController.Page.PageGameReady05, focusObject, false);
			}
			else {
				focusObject = GameObject.Find ("ButtonGameStart");
				ShowTutorialPage (null, TutorialController.Page.PageGameReady06, focusObject, false);
			}
		}
		else if ( TutorialController.Page.PageGameReady05 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			GameObject focusObject = GameObject.Find ("ButtonGameStart");
			ShowTutorialPage (null, TutorialController.Page.PageGameReady06, focusObject, false);
		}
		else if ( TutorialController.Page.PageGameReady06 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialGameReady ) {
			Singleton<GameManager>.Instance.UserData.openTutorialGameReady = true;
		}
		else if ( TutorialController.Page.PageCustom == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialCustom ) {
			// Custom, Recent and Favorite are single-page tutorials that set their flag on the
			// first close.
			Singleton<GameManager>.Instance.UserData.openTutorialCustom = true;
		}
		else if ( TutorialController.Page.PageRecent == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialRecent ) {
			Singleton<GameManager>.Instance.UserData.openTutorialRecent = true;
		}
		else if ( TutorialController.Page.PageFavorite == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialFavorite ) {
			Singleton<GameManager>.Instance.UserData.openTutorialFavorite = true;
		}
		else if ( TutorialController.Page.PageSearch01 == tutorialPage.page && 
				! Singleton<GameManager>.Instance.UserData.openTutorialSearch ) {
		// Search01 leads to Search02 focused on SpriteSearch; the search flag is set only when
		// Search03 closes.
		GameObject focusObject = GameObject.Find ("SpriteSearch");
			ShowTutorialPage (null, TutorialController.Page.PageSearch02, focusObject, false);
		}
		else if ( TutorialController.Page.PageSearch03 == tutorialPage.page && 
			! Singleton<GameManager>.Instance.UserData.openTutorialSearch ) {
			Singleton<GameManager>.Instance.UserData.openTutorialSearch = true;
		}

		if( null != tutorialPage ) {
			// The page is destroyed 0.1 s later, after any following page has already been
			// created.
			Destroy (tutorialPage.gameObject, 0.1f);
		}
	}

	public void OnSkipTutorialPage(TutorialPage tutorialPage)
	{
		// Skipping any recommendation or game-ready page sets both of those flags together, so
		// both sequences count as seen; search pages set only the search flag, and no further page
		// is opened.
		if ( TutorialController.Page.PageRecommand01 == tutorialPage.page || 
			TutorialController.Page.PageRecommand02 == tutorialPage.page || 
			TutorialController.Page.PageRecommand03 == tutorialPage.page || 
			TutorialController.Page.PageRecommand04 == tutorialPage.page || 
			TutorialController.Page.PageGameReady01 == tutorialPage.page || 
			TutorialController.Page.PageGameReady02 == tutorialPage.page || 
			TutorialController.Page.PageGameReady03 == tutorialPage.page || 
			TutorialController.Page.PageGameReady04 == tutorialPage.page || 
			TutorialController.Page.PageGameReady05 == tutorialPage.page || 
			TutorialController.Page.PageGameReady06 == tutorialPage.page ) {
			Singleton<GameManager>.Instance.UserData.openTutorialRecommand = true;
			Singleton<GameManager>.Instance.UserData.openTutorialGameReady = true;
		}
		else if (tutorialPage.page == TutorialController.Page.PageRecent) {
			Singleton<GameManager>.Instance.UserData.openTutorialRecent = true;
		}
		else if (tutorialPage.page == TutorialController.Page.PageFavorite) {
			Singleton<GameManager>.Instance.UserData.openTutorialFavorite = true;
		}
		else if ( TutorialController.Page.PageSearch01 == tutorialPage.page ||
				TutorialController.Page.PageSearch02 == tutorialPage.page ||
				TutorialController.Page.PageSearch03 == tutorialPage.page ) {
			Singleton<GameManager>.Instance.UserData.openTutorialSearch = true;
		}
		else if (TutorialController.Page.PageCustom == tutorialPage.page) {
			Singleton<GameManager>.Instance.UserData.openTutorialCustom = true;
		}

		if( null != tutorialPage ) {
			Destroy (tutorialPage.gameObject, 0.1f);
		}
	}
}
