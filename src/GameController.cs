/*
 * Keeps a static handle to the game screen controller and, on Start, gives the tile rail its music
 * data. Awake publishes the instance before any Start runs, so other code can call SetMusicData
 * first. If nothing did, Start builds a built-in default entry, opens its stream in the MIDI
 * controller, analyses it with the user's five note-type switches, and stores it.
 */
using System.IO;
using UnityEngine;
using UniRx;

public class GameController : MonoBehaviour {
	private static GameController instance = null;
	public static GameController Instance {
		get {
			return instance;
		}
	}

	public UIToggle toggleAutoplay;
	public UISprite spriteGuideBar;
	public GameTopLayer gameTopLayer;
	public TileRail tileRail;

	private MusicData musicData;

	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		toggleAutoplay.gameObject.SetActive (false);

		var panelGame = GameObject.Find ("PanelGame");
		var widget = GetComponent<UIWidget> ();
		if (null != widget && null != panelGame) {
			widget.SetAnchor(panelGame.transform);
			widget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
		}

		// The local declared below hides the field, so SetMusicData is what stores it; that is how
		// the rail call after this block receives it.
		if (null == musicData) {
			var musicData = new MusicData(MusicDataType.Music, SourceType.Builtin, "DefaultMusic1", "Asset://Music/1", 91);
			musicData.bestStarCount = 3;
			musicData.bestScore = 300L;

			Stream stream = Singleton<MusicDataManager>.Instance.GetMusicDataStream(musicData);
			Singleton<MidiController>.Instance.open(stream);
			Singleton<MidiController>.Instance.analysis(
				Singleton<GameManager>.Instance.UserDataRP.rpEnableDouble.Value,
				Singleton<GameManager>.Instance.UserDataRP.rpEnableLong.Value,
				Singleton<GameManager>.Instance.UserDataRP.rpEnableSlide.Value,
				Singleton<GameManager>.Instance.UserDataRP.rpEnableRepeat.Value,
				Singleton<GameManager>.Instance.UserDataRP.rpEnableSpin.Value);

			SetMusicData(musicData);
		}

		tileRail.SetMusicData (musicData);
	}

	void OnDestroy() {
		instance = null;
	}

	public void SetMusicData(MusicData musicData) {
		this.musicData = musicData;
	}
}
