/*
 * Drives a bottom tab bar of five main toggles plus a Music sub menu with Basic and Mania toggles,
 * and reports each chosen album through onSelectedAlbum. The toggle handlers share one pattern:
 * they act only when their toggle turns on, move the highlight with SelectFillSprite and save the
 * chosen index in UserData. OnBroadcastInitGameManager restores the saved main tab by switching
 * its toggle on with notification, which runs that tab's handler. The Music handler also restores
 * the saved sub tab once, on a short timer.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Index n in toggleMenu, spriteMenu, labelMenu and colorsMenuText must all refer to the same tab,
/// because SelectFillSprite looks up all four arrays with one index.
/// </summary>
public class BottomMenuWidget : MonoBehaviour {
    public UIToggle[] toggleMenu;
    public UISprite[] spriteMenu;
    public UILabel[] labelMenu;

    public UISprite spriteSelectBG;
    public GameObject ObjectMusicSubMenu;
    public UIToggle toggleMusicBasic;
    public UIToggle toggleMusicMania;

    /// <summary>
    /// Seconds used by every highlight tween: background slide, fade and colour changes.
    /// </summary>
    private const float AnimationTime = 0.2f;

    /// <summary>
    /// Receives Music, Mania, Custom, Search, Favorite or Recent. Each handler checks this for null
    /// first, so selections made before a listener is assigned are dropped.
    /// </summary>
    public delegate void OnSelectedAlbum(AlbumType albumType);
    public OnSelectedAlbum onSelectedAlbum;

    private Dictionary<UISprite, System.IDisposable> dicToggleDisposable = new Dictionary<UISprite, System.IDisposable>();

    /// <summary>
    /// Accent tint for each tab, in the same order as toggleMenu. The selected tab's sprite and
    /// label fade from white to this colour, and back to white when it loses the selection.
    /// </summary>
    private Color[] colorsMenuText = {
Util.ColorHex(0xff621dff),
Util.ColorHex(0x4f9affff),
Util.ColorHex(0x9d82ffff),
Util.ColorHex(0xffb400ff),
Util.ColorHex(0x20b252ff)
        };

    void Start () {
	}

    void OnBroadcastInitGameManager() {
        // The saved index may be out of range, for example from older or reset data. Any value
        // outside 0..toggleMenu.Length-1 falls back to tab 0.
        int indexMainMenu = Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex;
        int indexSubMenu = Singleton<GameManager>.Instance.UserData.lastSelectSubMenuIndex;
        if(0 <= indexMainMenu && toggleMenu.Length > indexMainMenu) {
            // Set(true, true) also notifies the toggle's listeners, so the matching OnToggle
            // handler runs and re-applies the highlight and the album.
            toggleMenu[indexMainMenu].Set(true, true);
        }
        else {
            toggleMenu[0].Set(true, true);
        }
    }

    /// <summary>
    /// -1 means no tab is highlighted yet, so the first call has no previous tab to fade back.
    /// </summary>
    private int selectedButtonIndex = -1;
    private void SelectFillSprite(int buttonIndex) {
        // Toggle notifications can repeat for the same tab, and this return keeps the running
        // tweens from restarting.
        if(selectedButtonIndex == buttonIndex) {
            return;
        }
        UIToggle toggle = toggleMenu[buttonIndex];
        if(0 <= buttonIndex) {
            spriteSelectBG.enabled = true;
            TweenPosition tweenPosition = spriteSelectBG.GetComponent<TweenPosition>();
            if (null != tweenPosition) {
                Vector3 fromV3 = spriteSelectBG.transform.localPosition;
                Vector3 toV3 = toggle.transform.localPosition;
                // ResetToBeginning is called before from/to are changed so the tween restarts from
                // its start instead of resuming partway.
                tweenPosition.ResetToBeginning();
                tweenPosition.from = fromV3;
                tweenPosition.to = toV3;
                tweenPosition.duration = AnimationTime;
                tweenPosition.PlayForward();
            }
            TweenAlpha tweenAlpha = spriteSelectBG.GetComponent<TweenAlpha>();
            if (null != tweenAlpha) {
                tweenAlpha.ResetToBeginning();
                tweenAlpha.duration = AnimationTime;
                tweenAlpha.PlayForward();
            }
        }
        else {
            spriteSelectBG.enabled = false;
        }

        // The old tab must be faded using selectedButtonIndex before it is overwritten at the end.
        // Example: going from 0 to 3 fades tab 0 from colorsMenuText[0] to white, then tints tab 3
        // from white to colorsMenuText[3].
        if(0 <= selectedButtonIndex) {
            UISprite spriteLastSelected = spriteMenu[selectedButtonIndex];
            UILabel labelLastSelected = labelMenu[selectedButtonIndex];
            TweenColor tweenColor = spriteLastSelected.GetComponent<TweenColor>();
            if(null != tweenColor) {
                tweenColor.ResetToBeginning();
                tweenColor.from = colorsMenuText[selectedButtonIndex];
                tweenColor.to = Color.white;
                tweenColor.duration = AnimationTime;
                tweenColor.PlayForward();
            }
            tweenColor = labelLastSelected.GetComponent<TweenColor>();
            if (null != tweenColor) {
                tweenColor.ResetToBeginning();
                tweenColor.from = colorsMenuText[selectedButtonIndex];
                tweenColor.to = Color.white;
                tweenColor.duration = AnimationTime;
                tweenColor.PlayForward();
            }
        }
        if(0 <= buttonIndex) {
            UISprite sprite = spriteMenu[buttonIndex];
            UILabel label = labelMenu[buttonIndex];
            TweenColor tweenColor = sprite.GetComponent<TweenColor>();
            if (null != tweenColor) {
                tweenColor.ResetToBeginning();
                tweenColor.from = Color.white;
                tweenColor.to = colorsMenuText[buttonIndex];
                tweenColor.duration = AnimationTime;
                tweenColor.PlayForward();
            }
            tweenColor = label.GetComponent<TweenColor>();
            if (null != tweenColor) {
                tweenColor.ResetToBeginning();
                tweenColor.from = Color.white;
                tweenColor.to = colorsMenuText[buttonIndex];
                tweenColor.duration = AnimationTime;
                tweenColor.PlayForward();
            }
        }

        selectedButtonIndex = buttonIndex;
    }

    private bool initMusicSubMenuIndex = false;
    /// <summary>
    /// Re-running the Basic and Mania handlers with their current toggles re-sends whichever sub
    /// album is on. Returning to Music therefore restores its sub album without a new click.
    /// </summary>
    public void OnToggleMusic(UIToggle toggle) {
        if(toggle.value) {
            ObjectMusicSubMenu.SetActive(true);

            OnToggleMusicBasic(toggleMusicBasic);
            OnToggleMusicMania(toggleMusicMania);

            SelectFillSprite(0);
            Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex = 0;

            // Runs only on the first time Music is switched on. AddTo(this) disposes the timer if
            // this component is destroyed before the 10 ms pass.
            if(!initMusicSubMenuIndex) {
                initMusicSubMenuIndex = true;
                UniRx.Observable.Timer(System.TimeSpan.FromMilliseconds(10)).Subscribe(_ => {
                    // Saved sub index 0 selects Basic and 1 selects Mania; any other value falls
                    // back to Basic.
                    if(Singleton<GameManager>.Instance.UserData.lastSelectSubMenuIndex == 0) {
                        toggleMusicBasic.Set(true, true);
                    }
                    else if(Singleton<GameManager>.Instance.UserData.lastSelectSubMenuIndex == 1) {
                        toggleMusicMania.Set(true, true);
                    }
                    else {
                        toggleMusicBasic.Set(true, true);
                    }
                })
                .AddTo(this);
            }
        }
    }

    /// <summary>
    /// Custom, Search, Favorite and Recent share this shape: hide the Music sub menu, report the
    /// album, highlight tab 1 to 4 and save that index as the main tab.
    /// </summary>
    public void OnToggleCustom(UIToggle toggle) {
        if(toggle.value) {
            ObjectMusicSubMenu.SetActive(false);

            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Custom);
            }

            SelectFillSprite(1);
            Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex = 1;
        }
    }

    public void OnToggleSearch(UIToggle toggle) {
        if(toggle.value) {
            ObjectMusicSubMenu.SetActive(false);

            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Search);
            }

            SelectFillSprite(2);
            Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex = 2;
        }
    }

    public void OnToggleFavorite(UIToggle toggle) {
        if(toggle.value) {
            ObjectMusicSubMenu.SetActive(false);

            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Favorite);
            }

            SelectFillSprite(3);
            Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex = 3;
        }
    }

    public void OnToggleRecent(UIToggle toggle) {
        if(toggle.value) {
            ObjectMusicSubMenu.SetActive(false);

            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Recent);
            }

            SelectFillSprite(4);
            Singleton<GameManager>.Instance.UserData.lastSelectMainMenuIndex = 4;
        }
    }

    /// <summary>
    /// Basic and Mania act only when switched on, so the notification from the toggle turning off
    /// is ignored. They save sub index 0 or 1, which OnToggleMusic reads on first activation.
    /// </summary>
    public void OnToggleMusicBasic(UIToggle toggle) {
        if(toggle.value) {
            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Music);
            }
            Singleton<GameManager>.Instance.UserData.lastSelectSubMenuIndex = 0;
        }
    }

    public void OnToggleMusicMania(UIToggle toggle) {
        if(toggle.value) {
            if(null != onSelectedAlbum) {
                onSelectedAlbum(AlbumType.Mania);
            }
            Singleton<GameManager>.Instance.UserData.lastSelectSubMenuIndex = 1;
        }
    }
}
