/*
 * Builds the two scenes' object trees in code. Start registers BuildIntro and BuildMain under
 * indexes 0 and 1, then loads index 0. Each builder makes roots with Root and nests objects with
 * Child and the typed helpers. It stores the new components into fields of the scene's
 * controllers, and the object names given here are the names HostView.Find matches. BuildMain's
 * sub-builders each hang a widget under a given parent and wire button and toggle events to a
 * LobbyController or menu method by name. Tweens are added switched off, and Views.Fill runs only
 * once the whole lobby tree exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Builds the root objects of scene 0 (IntroScene) and scene 1 (the lobby) as the editor's
    /// scenes held them: the objects the code finds by name, the components, the wires of their
    /// buttons and toggles; every other serialized field is filled by Views.Fill.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Pairs index 0 with BuildIntro and index 1 with BuildMain; Start calls it before loading
        /// index 0, so both builders are registered before the first load.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene(0, "Intro", BuildIntro);
            Engine.RegisterScene(1, "Main", BuildMain);
        }

        /// <summary>Starts the game as the player does: scene 0, which loads scene 1.</summary>
        public static void Start()
        {
            Register();
            Engine.LoadScene(0);
        }

        // ------------------------------------------------------------ scene 0
        static void BuildIntro()
        {
            GameObject root = Root("UI Root", typeof(UIRoot));
            // The camera is tagged MainCamera, which is what Camera.main looks up; HostView needs
            // Camera.main for tile rectangles, and Describe skips tiles while it is null.
            Child(root, "Camera", typeof(Camera)).tag = "MainCamera";
            // IntroScene sits on its own root, outside UI Root, while its texture fields point at
            // children of UI Root.
            IntroScene intro = Root("IntroScene").AddComponent<IntroScene>();
            intro.textureBI = Texture(root, "TextureBI", true);
            // TextureBI starts active with two switched-off one-second tweens, one scaling toward
            // 1.1 and one fading toward 0; only their end values are set here.
            Tween<TweenScale>(intro.textureBI.gameObject, 1f).to = new Vector3(1.1f, 1.1f, 1f);
            Tween<TweenAlpha>(intro.textureBI.gameObject, 1f).to = 0f;
            // TextureHeadphone starts inactive, so HostView neither shows nor finds it until it is
            // switched on; its tween fades from 0 to 1 in one second.
            intro.textureHeadphone = Texture(root, "TextureHeadphone", false);
            TweenAlpha fade = Tween<TweenAlpha>(intro.textureHeadphone.gameObject, 1f);
            fade.from = 0f;
            fade.to = 1f;
        }

        // ------------------------------------------------------------ scene 1
        static void BuildMain()
        {
            GameObject uiRoot = Root("UI Root", typeof(UIRoot));
            GameObject camera = Child(uiRoot, "Camera", typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";

            // Panel depths rise from 0 for PanelUI_Under to 600 for PanelSplash; NGUI draws a
            // panel with higher depth over lower ones, so the splash covers everything and the
            // transition sits just below it.
            GameObject panelUI_Under = Panel(uiRoot, "PanelUI_Under", 0);
            GameObject panelUI = Panel(uiRoot, "PanelUI", 10, typeof(PanelUI));
            GameObject panelGame_Under = Panel(uiRoot, "PanelGame_Under", 20, typeof(PanelGame_Under));
            GameObject panelGame = Panel(uiRoot, "PanelGame", 30, typeof(PanelGame));
            Panel(uiRoot, "PanelTap", 40);
            Panel(uiRoot, "PanelPopup", 100);
            Panel(uiRoot, "PanelTutorial", 200);
            Panel(uiRoot, "PanelToast", 300);
            Panel(uiRoot, "PanelBanner", 400);
            GameObject panelTransition = Panel(uiRoot, "PanelTransition", 500);
            GameObject panelSplash = Panel(uiRoot, "PanelSplash", 600);
            // The game panels start inactive, so the lobby shows first, and HostView.Screen and
            // Find skip them and all their children until they are switched on.
            panelGame_Under.SetActive(false);
            panelGame.SetActive(false);

            // Two AudioSource components share one root; none of their settings are set here.
            GameObject audioSources = Root("AudioSources");
            audioSources.AddComponent<AudioSource>();
            audioSources.AddComponent<AudioSource>();

            // GameScene before LobbyController: its Start runs first
            GameScene gameScene = Root("GameScene").AddComponent<GameScene>();
            // GameScene gets the splash panel and a half-second alpha tween toward 0 on that same
            // panel; TextureSplash is an empty texture under it.
            gameScene.panelSplash = panelSplash.GetComponent<UIPanel>();
            gameScene.tweenAlphaSplash = Tween<TweenAlpha>(panelSplash, 0.5f);
            gameScene.tweenAlphaSplash.to = 0f;
            Child(panelSplash, "TextureSplash", typeof(UITexture));

            // The transition object keeps its BoxCollider and its UITexture switched off, so
            // HostView.Click reports it as not taking clicks until the collider is enabled.
            GameObject transition = Child(panelTransition, "TransitionTexture", typeof(TransitionTexture), typeof(BoxCollider));
            transition.GetComponent<BoxCollider>().enabled = false;
            UITexture transitionTexture = transition.AddComponent<UITexture>();
            transitionTexture.enabled = false;

            // LobbyController's panel fields refer to the four panels made above; the album goes
            // under a Lobby child of PanelUI_Under, while the bottom menu, top widget and popup
            // menu go under PanelUI.
            LobbyController lobby = Root("LobbyController").AddComponent<LobbyController>();
            Root("TutorialController").AddComponent<TutorialController>();
            lobby.panelUI_Under = panelUI_Under.GetComponent<UIPanel>();
            lobby.panelUI = panelUI.GetComponent<UIPanel>();
            lobby.panelGame_Under = panelGame_Under.GetComponent<UIPanel>();
            lobby.panelGame = panelGame.GetComponent<UIPanel>();
            Views.KeepNull(lobby, "gameResultPopup");
            lobby.objectLobby = Child(panelUI_Under, "Lobby");
            lobby.albumWidget = BuildAlbum(lobby.objectLobby);
            lobby.bottomMenuWidget = BuildBottomMenu(panelUI);
            BuildTopWidget(panelUI, lobby);
            BuildPopupMenu(panelUI, lobby);

            // Fill runs last, over every root Engine.Roots returns, after every field set in this
            // method already holds its object.
            foreach (GameObject root in Engine.Roots()) Views.Fill(root);
        }

        /// <summary>
        /// Each currency button carries a label with a DigitLabelAnimator, and the coin and disc
        /// sprites are added beside those labels, under the buttons, through the label's parent.
        /// The path TopWidget/ButtonCoin therefore reaches a button wired to
        /// LobbyController.OnClickCoin.
        /// </summary>
        static void BuildTopWidget(GameObject parent, LobbyController lobby)
        {
            TopWidget top = Child(parent, "TopWidget", typeof(UIWidget)).AddComponent<TopWidget>();
            top.labelLevel = Label(top.gameObject, "LabelLevel", "1");
            top.labelAnimatorJewel = Label(Button(top.gameObject, "ButtonJewel", lobby, "OnClickJewel"), "LabelJewel", "0").gameObject.AddComponent<DigitLabelAnimator>();
            top.labelAnimatorCoin = Label(Button(top.gameObject, "ButtonCoin", lobby, "OnClickCoin"), "LabelCoin", "0").gameObject.AddComponent<DigitLabelAnimator>();
            top.spriteCoin = Sprite(top.labelAnimatorCoin.transform.parent.gameObject, "SpriteCoin", "icon_coin");
            top.labelAnimatorDisc = Label(Button(top.gameObject, "ButtonDisc", lobby, "OnClickDisc"), "LabelDisc", "0").gameObject.AddComponent<DigitLabelAnimator>();
            // The disc icon's rotation tween turns toward -360 degrees on Z in 0.3 seconds.
            top.tweenDiscIcon = Tween<TweenRotation>(Sprite(top.labelAnimatorDisc.transform.parent.gameObject, "SpriteDisc", "icon_lp").gameObject, 0.3f);
            top.tweenDiscIcon.to = new Vector3(0f, 0f, -360f);
            // The charge-time label and the premium sprite start inactive, and the experience
            // slider, which hangs under ButtonUserInfo, starts at 0.
            top.labelDiscChargeTime = Label(top.gameObject, "LabelDiscChargeTime", "");
            top.labelDiscChargeTime.gameObject.SetActive(false);
            top.sliderDiscCharge = Child(top.gameObject, "SliderDiscCharge", typeof(UISlider)).GetComponent<UISlider>();
            top.sliderExp = Child(Button(top.gameObject, "ButtonUserInfo", lobby, "OnClickUserInfo"), "SliderExp", typeof(UISlider)).GetComponent<UISlider>();
            top.sliderExp.value = 0f;
            top.spritePremium = Sprite(top.gameObject, "SpritePremium", "icon_premium");
            top.spritePremium.gameObject.SetActive(false);
            top.bonusCoinPool = Child(top.gameObject, "BonusCoinPool");
        }

        /// <summary>
        /// Fills three parallel arrays in the order of names, so index 0 is Music and 4 is Recent.
        /// Each name gives its object names, sprite, localization key and handler; Search, for
        /// example, makes ToggleSearch, SpriteSearch with icon_menu_search, and LabelSearch with
        /// key menu_search, and calls OnToggleSearch.
        /// </summary>
        static BottomMenuWidget BuildBottomMenu(GameObject parent)
        {
            BottomMenuWidget menu = Child(parent, "BottomMenuWidget").AddComponent<BottomMenuWidget>();
            string[] names = { "Music", "Custom", "Search", "Favorite", "Recent" };
            menu.toggleMenu = new UIToggle[names.Length];
            menu.spriteMenu = new UISprite[names.Length];
            menu.labelMenu = new UILabel[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // The five main toggles share group 1 and the two sub-menu toggles share group 2;
                // in NGUI a group lets only one toggle be on, so picking Basic or Mania leaves the
                // main selection as it is.
                menu.toggleMenu[i] = Toggle(menu.gameObject, "Toggle" + names[i], 1, menu, "OnToggle" + names[i]);
                menu.spriteMenu[i] = Sprite(menu.toggleMenu[i].gameObject, "Sprite" + names[i], "icon_menu_" + names[i].ToLower());
                Tween<TweenColor>(menu.spriteMenu[i].gameObject, 0.2f);
                menu.labelMenu[i] = Localized(menu.toggleMenu[i].gameObject, "Label" + names[i], "menu_" + names[i].ToLower());
                Tween<TweenColor>(menu.labelMenu[i].gameObject, 0.2f);
            }
            // The selection background gets switched-off position and alpha tweens of 0.2 seconds.
            menu.spriteSelectBG = Sprite(menu.gameObject, "SpriteSelectBG", "img_menu_select");
            Tween<TweenPosition>(menu.spriteSelectBG.gameObject, 0.2f);
            Tween<TweenAlpha>(menu.spriteSelectBG.gameObject, 0.2f);
            menu.ObjectMusicSubMenu = Child(menu.gameObject, "MusicSubMenu");
            menu.toggleMusicBasic = Toggle(menu.ObjectMusicSubMenu, "ToggleMusicBasic", 2, menu, "OnToggleMusicBasic");
            Localized(menu.toggleMusicBasic.gameObject, "LabelBasic", "menu_basic");
            menu.toggleMusicMania = Toggle(menu.ObjectMusicSubMenu, "ToggleMusicMania", 2, menu, "OnToggleMusicMania");
            Localized(menu.toggleMusicMania.gameObject, "LabelMania", "menu_mania");
            return menu;
        }

        /// <summary>
        /// For each name this makes ScrollView&lt;name&gt; with a soft-clipped 720 by 1000 panel
        /// and a TableView&lt;name&gt; of the same size inside it. It also makes a hidden
        /// LabelEmptyList&lt;name&gt; under the album itself, and every scroll view starts
        /// inactive.
        /// </summary>
        static AlbumWidget BuildAlbum(GameObject parent)
        {
            AlbumWidget album = Child(parent, "AlbumWidget").AddComponent<AlbumWidget>();
            string[] names = { "Basic", "Mania", "Custom", "Recent", "Favorite", "Search" };
            foreach (string name in names)
            {
                GameObject scroll = Child(album.gameObject, "ScrollView" + name, typeof(UIPanel), typeof(UIScrollView));
                UIPanel panel = scroll.GetComponent<UIPanel>();
                panel.clipping = UIPanel.Clipping.SoftClip;
                panel.baseClipRegion = new Vector4(0f, 0f, 720f, 1000f);
                GameObject table = Child(scroll, "TableView" + name, typeof(UIWidget), typeof(TableView));
                table.GetComponent<UIWidget>().SetDimensions(720, 1000);
                scroll.SetActive(false);
                // Fields are found by name through reflection, so AlbumWidget needs public fields
                // scrollView<name>, tableView<name> and labelEmptyList<name> for every entry. For
                // Basic these are scrollViewBasic, tableViewBasic and labelEmptyListBasic; a
                // missing field makes GetField return null and SetValue throw.
                typeof(AlbumWidget).GetField("scrollView" + name).SetValue(album, scroll.GetComponent<UIScrollView>());
                typeof(AlbumWidget).GetField("tableView" + name).SetValue(album, table.GetComponent<TableView>());
                // The key is the name lowercased, e.g. message_empty_list_basic.
                UILabel empty = Localized(album.gameObject, "LabelEmptyList" + name, "message_empty_list_" + name.ToLower());
                empty.gameObject.SetActive(false);
                typeof(AlbumWidget).GetField("labelEmptyList" + name).SetValue(album, empty);
            }
            // The lock and network labels and the custom-list indicator all start inactive.
            album.labelLockListCustom = Localized(album.gameObject, "LabelLockListCustom", "message_lock_list_custom");
            album.labelLockListCustom.gameObject.SetActive(false);
            album.labelNeedNetworkConnect = Localized(album.gameObject, "LabelNeedNetworkConnect", "message_need_network_connect");
            album.labelNeedNetworkConnect.gameObject.SetActive(false);
            album.indicatorCustomList = Child(album.gameObject, "IndicatorCustomList", typeof(Indicator)).GetComponent<Indicator>();
            album.indicatorCustomList.gameObject.SetActive(false);
            return album;
        }

        /// <summary>
        /// Type1 and Type2 each get the same three buttons wired to the same lobby methods; only
        /// Type1's achievement button gets the SpriteNewAchievement badge.
        /// </summary>
        static void BuildPopupMenu(GameObject parent, LobbyController lobby)
        {
            PopupMenuWidget menu = Child(parent, "PopupMenuWidget").AddComponent<PopupMenuWidget>();
            menu.objectType1 = Child(menu.gameObject, "Type1");
            menu.objectType2 = Child(menu.gameObject, "Type2");
            foreach (GameObject type in new[] { menu.objectType1, menu.objectType2 })
            {
                // Both types use the same names, so when both are active HostView.Find with a bare
                // ButtonSetting returns the one collected last, which is Type2's; a path such as
                // Type1/ButtonSetting picks the other.
                Button(type, "ButtonSetting", lobby, "OnClickSetting");
                Button(type, "ButtonLeaderboard", lobby, "OnClickLeaderboard");
                GameObject achievement = Button(type, "ButtonAchievement", lobby, "OnClickAchevement");
                if (type == menu.objectType1) menu.spriteNewAchievement = Sprite(achievement, "SpriteNewAchievement", "icon_new");
            }
        }

        // ------------------------------------------------------------ helpers
        public static GameObject Root(string name, params Type[] components)
        {
            // Root passes its components straight to the GameObject constructor and puts the
            // object on the UI layer, which Child then copies to each descendant.
            GameObject go = new GameObject(name, components);
            go.layer = LayerMask.NameToLayer("UI");
            return go;
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            // Child sets layer and parent before adding components, so their Awake already sees
            // the parent; SetParent with false keeps the new object's identity local transform
            // instead of preserving its world position.
            GameObject go = new GameObject(name);
            go.layer = parent.layer;
            go.transform.SetParent(parent.transform, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        static GameObject Panel(GameObject parent, string name, int depth, params Type[] components)
        {
            // The UIPanel comes first and gets its depth before the extra components are added.
            GameObject go = Child(parent, name, typeof(UIPanel));
            go.GetComponent<UIPanel>().depth = depth;
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        static UILabel Label(GameObject parent, string name, string text)
        {
            UILabel label = Child(parent, name, typeof(UILabel)).GetComponent<UILabel>();
            label.text = text;
            return label;
        }

        static UILabel Localized(GameObject parent, string name, string key)
        {
            // The text starts empty and the UILocalize key supplies it.
            UILabel label = Label(parent, name, "");
            label.gameObject.AddComponent<UILocalize>().key = key;
            return label;
        }

        static UISprite Sprite(GameObject parent, string name, string spriteName)
        {
            UISprite sprite = Child(parent, name, typeof(UISprite)).GetComponent<UISprite>();
            sprite.spriteName = spriteName;
            return sprite;
        }

        static UITexture Texture(GameObject parent, string name, bool active)
        {
            UITexture texture = Child(parent, name, typeof(UITexture)).GetComponent<UITexture>();
            texture.gameObject.SetActive(active);
            return texture;
        }

        static GameObject Button(GameObject parent, string name, MonoBehaviour target, string method)
        {
            // Every button is a sprite with a BoxCollider and a UIButton; its onClick gets one
            // EventDelegate naming a method on target, so a renamed handler is not caught at
            // compile time.
            GameObject go = Child(parent, name, typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
            UIButton button = go.GetComponent<UIButton>();
            button.onClick.Add(new EventDelegate(target, method, button));
            return go;
        }

        static UIToggle Toggle(GameObject parent, string name, int group, MonoBehaviour target, string method)
        {
            GameObject go = Child(parent, name, typeof(UISprite), typeof(BoxCollider), typeof(UIToggle));
            UIToggle toggle = go.GetComponent<UIToggle>();
            toggle.group = group;
            toggle.onChange.Add(new EventDelegate(target, method, toggle));
            return toggle;
        }

        static T Tween<T>(GameObject go, float duration) where T : UITweener
        {
            // UITweener animates only while enabled, so a tween added here stays still until
            // something enables or plays it; callers set only from and to.
            T tween = go.AddComponent<T>();
            tween.duration = duration;
            tween.enabled = false;
            return tween;
        }
    }
}
