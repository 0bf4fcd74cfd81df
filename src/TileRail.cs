/*
 * Runs a four-rail falling-tile rhythm game on a MIDI note list. SetNoteList turns the notes into
 * a queue of TileData. Each frame during play, GenerateTile spawns pooled tiles up to a screen
 * ahead, RemoveTile recycles passed tiles or reports a miss, and ScrollRail moves the anchor by
 * what GetScrollPos takes from the front tile durations. Consumed data goes back to the end of the
 * queue, so the song loops. Speed rises by star steps through reactive properties that also drive
 * bonus time, gift boxes and the best-score label. The call order is SetMusicData, then
 * PrepareGame, then ReadyGame, then PlayGame; StopGame or MissGame ends play, and a continue
 * re-enters through PauseGame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class TileRail : MonoBehaviour {

	public GameTopLayer gameTopLayer;
	public GameReadyLayer gameReadyLayer;
	public GameObject scrollAnchor;
	public GameObject upperEffectAnchor;
	public GameObject tilePool;

	public UILabel labelScore;
	public DigitLabelAnimator labelAnimatorScore;
	public UILabel labelBestScore;

	public UIToggle toggleRecVideo;
	public UILabel labelScrollSpeedSec_Debug;
	public UIToggle toggleAutoPlay;

	/// <summary>
	/// Scaled frame time, Time.deltaTime × scrollPerSecWeightApplied. The play loop advances the
	/// speed blend with the previous frame's value before overwriting it.
	/// </summary>
	public float deltaTime;
	/// <summary>
	/// Seconds played across loops: nPlayLoopCnt × fCurMidiTotalSecs + current MIDI seconds. Star
	/// steps and the result record use it.
	/// </summary>
	public float playTimeMidi;
	/// <summary>
	/// While negative, GetScrollPos updates neither playTimeMidi nor the star step. ReadyGame
	/// resets it to -1.
	/// </summary>
	public int nPlayLoopCnt = -1;
	public float fCurMidiTotalSecs;

	/// <summary>
	/// Distance scrolled, in rail units. ScrollRail puts the anchor at scrollPosStartY -
	/// scrollPosCurrent, so the value minus scrollPosStartY is the local y that sits at the anchor
	/// parent's origin.
	/// </summary>
	public float scrollPosCurrent;
	/// <summary>
	/// Seconds of play per star step, also used as the time one speed change is blended over.
	/// </summary>
	public float starStepPlayDuration;
	public int starStep;
	public int continuePlayCount;

	/// <summary>
	/// Rail units per second. PrepareGame sets it to 320 / single-note seconds, so one single note
	/// is 320 units tall.
	/// </summary>
	public float scrollPerSec = 320.0f;
	/// <summary>
	/// Target speed as a time ratio: 1 is base speed and smaller values are faster. The Prev field
	/// holds the blend start, InverseApplied the current blended value, Applied its reciprocal, and
	/// Interval the time elapsed in the blend.
	/// </summary>
	public float scrollPerSecWeightInverse = 1.0f;
	private float scrollPerSecWeightPrevInverse = 1.0f;
	public float scrollPerSecWeightInverseApplied = 1.0f;
	public float scrollPerSecWeightApplied = 1.0f;
	public float scrollPerSecWeightInterval = 1.0f;

	public TileTouchController tileTouchController;

	private PanelGame_Under panelGameUnder;
	private UIRoot uiRoot;

	private MusicData musicData;

	private bool playedBonusTime;
	private bool playingBonusTime;

	public float singleNoteSecs = 0.3f;

	public float currentStepSpeedSec = 1.0f;
	private float stepSecDnRate;
	private float singleNoteHeight = 300.0f;

	[SerializeField]
	public float playSpeed = 1.0f;
	
	public float scrollPosStartY = 300.0f;
	private float heightReadyLayer = 150.0f;
	/// <summary>
	/// Compared with TileData.CreateIndex so that each spawn of the MUSIC_FINISH entry counts as
	/// one play loop only once.
	/// </summary>
	private float lastFinishTileCreateIndex;
	private TileData lastFinishTileData;

	/// <summary>
	/// X offsets for rails 0 to 3, handed to Tile.Init. Every rail index in this class is kept in
	/// 0..3 with % 4.
	/// </summary>
	private float[] railPosArray = new float[] { -270.0f, -90.0f, 90.0f, 270.0f };

	/// <summary>
	/// One pool per TileType, filled lazily by GetMemoryPool or MakePrefab. Tiles and effects
	/// return here instead of being destroyed.
	/// </summary>
	private Dictionary<TileType, MemoryPool> dicMemoryPool = new Dictionary<TileType, MemoryPool> ();
	private Dictionary<TileType, string> dicPrefabPathname = new Dictionary<TileType, string> () {
		{ TileType.MISS,	 		"Prefabs/TileMiss"	},
		{ TileType.START,	 		"Prefabs/TileStart"	},
		{ TileType.SINGLE,	 		"Prefabs/TileSingle"	},
		{ TileType.LONG,	 		"Prefabs/TileLong"	},
		{ TileType.SLIDE,	 		"Prefabs/TileSlide"	},
		{ TileType.REPEAT,	 		"Prefabs/TileRepeat"	},
		{ TileType.SPIN,	 		"Prefabs/TileSpin"	},
		{ TileType.COIN,	 		"Prefabs/TileCoin"	},
		{ TileType.GIFTBOX,	 		"Prefabs/TileGiftbox"	},
		{ TileType.ROTATING_EFFECT,	"Prefabs/RotatingEffect"	},
		{ TileType.SCORE_EFFECT,	"Prefabs/ScoreEffect"	},
		{ TileType.TAP_EFFECT,		"Prefabs/TapEffect"	},
		{ TileType.DOT_LIGHT_EFFECT,"Prefabs/DotLightEffect"	},
	};

	/// <summary>
	/// The front entry is the tile currently being scrolled through. Entries passed by GetScrollPos
	/// are appended to the end again unless flagged REMOVE_NEXT_TIME.
	/// </summary>
	private List<TileData> listTileData = null;
	/// <summary>
	/// Spawned tiles in rail order, lowest first. RemoveTile and PauseGame depend on index 0 being
	/// the front tile.
	/// </summary>
	private List<Tile> listPlayTile;

	/// <summary>
	/// Reused by AutoPlay for every simulated touch instead of allocating one per frame.
	/// </summary>
	private TileTouchInfo touchInfoTemp = new TileTouchInfo();

	private IDisposable disposablePlay;
	private IDisposable disposableScrollAnimate;
	private IDisposable disposablePause;

	private ReactiveProperty<long> rpScore;
	private ReactiveProperty<int> rpPlayCount;
	private ReactiveProperty<int> rpStarCount;
	private ReactiveProperty<int> rpBonusTimeCount;
	private ReactiveProperty<int> rpGiftboxCount;

	private static TileRail instance = null;
	public static TileRail Instance { get { return instance; } }

	public float SingleNoteHeight { get { return singleNoteHeight; } }

	public List<TileData> ListTileData {
		get { return listTileData; }
		set { SetListTileData (value); }
	}

	/// <summary>
	/// Play is running exactly while the per-frame subscription exists; StopGame and PauseGame null
	/// it.
	/// </summary>
	public bool IsPlay { get { return null != disposablePlay; } }

	/// <summary>
	/// Key of the tile that may be touched next. RemoveTile sets it to the first unfinished tile
	/// still on the rail, and PauseGame sets it to the inserted restart tile.
	/// </summary>
	private int availableTouchTileKey = -1;
	public int AvailableTouchTileKey { get { return availableTouchTileKey; } }

	private bool autoPlay = false;

	/// <summary>
	/// Turned off once the best score is broken, so the label and sound fire at most once per game.
	/// </summary>
	private bool enableCheckBestScore = true;

	private float gameScoreScale = 1.0f;
	public float GameScoreScale { get { return gameScoreScale; } }

	/// <summary>
	/// Offset above the origin line of the line where AutoPlay touches tiles and where repeat and
	/// spin tiles begin their slow scroll in GetScrollPos.
	/// </summary>
	private const float CONST_SLOW_LINE_Y_OFFSET = 450.0f;

	private MidiAnalysisInfo analysisInfo;

	void Awake () {
	}

	void Start () {
		// The static Instance is set here, not in Awake, so other objects can only reach it after
		// this Start has run.
		instance = this;

		if (null != toggleRecVideo) {
			toggleRecVideo.gameObject.SetActive(false);
		}

		uiRoot = FindObjectOfType<UIRoot> ();
		panelGameUnder = GameObject.Find("PanelGame_Under").GetComponent<PanelGame_Under>();
		panelGameUnder.BackgroundEffectStep = 1;

		if (null == tileTouchController) {
			tileTouchController = GetComponent<TileTouchController>();
		}

		// Pre-fills pools with starting sizes. Types not listed here, such as GIFTBOX, get a
		// 20-item pool on first use in MakeTile.
		GetMemoryPool (TileType.START, 1);
		GetMemoryPool (TileType.MISS, 2);
		GetMemoryPool (TileType.SINGLE, 15);
		GetMemoryPool (TileType.LONG, 10);
		GetMemoryPool (TileType.SLIDE, 10);
		GetMemoryPool (TileType.REPEAT, 3);
		GetMemoryPool (TileType.SPIN, 3);
		GetMemoryPool (TileType.COIN, 20);
		GetMemoryPool (TileType.ROTATING_EFFECT, 30);
		GetMemoryPool (TileType.SCORE_EFFECT, 30);
		GetMemoryPool (TileType.TAP_EFFECT, 30);
		GetMemoryPool (TileType.DOT_LIGHT_EFFECT, 30);

		// Must run before PlayGame, which writes rpStarCount.
		InitReactiveProperty ();

		gameScoreScale = GameManager.Instance.UserDataRP.rpGameDifficult.Value;
	}

	/// <summary>
	/// Disposes all three subscriptions so no timer or update callback touches this destroyed
	/// object, then clears the singleton.
	/// </summary>
	void OnDestroy () {
		if (null != disposablePlay) {
			disposablePlay.Dispose ();
			disposablePlay = null;
		}
		if (null != disposableScrollAnimate) {
			disposableScrollAnimate.Dispose ();
			disposableScrollAnimate = null;
		}
		if (null != disposablePause) {
			disposablePause.Dispose ();
			disposablePause = null;
		}

		instance = null;
	}

	/// <summary>
	/// When the app is backgrounded during play, completed tiles are cleared and a restart tile is
	/// inserted, so play resumes only from that tile.
	/// </summary>
	void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus) {
			if (null != disposablePlay) {
				RemoveUsedTiles ();
				PauseGame ();
			}
		}
	}

	public void SetMusicData (MusicData musicData) {
		this.musicData = musicData;

		// Example: gameSpeed 2 gives an inverse of 0.5 and an applied weight of 2, so frame time
		// is doubled. All three values are set equal, so no blend starts.
		scrollPerSecWeightInverse = 1.0f / this.musicData.gameSpeed;
		scrollPerSecWeightPrevInverse = scrollPerSecWeightInverse;
		scrollPerSecWeightInverseApplied = scrollPerSecWeightInverse;
		scrollPerSecWeightApplied = 1.0f / scrollPerSecWeightInverseApplied;

		// PrepareGame reads the note list from MidiController, so MIDI data must already be loaded
		// when this is called.
		PrepareGame ();

		gameReadyLayer.SetMusicData (musicData);
	}

	private void InitReactiveProperty () {

		rpScore = new ReactiveProperty<long> (0);
		// UniRx invokes the subscriber at once with the current value 0, so the label animates
		// once at setup.
		rpScore.Subscribe (value => {
			labelAnimatorScore.SetValue (value);

			TweenScale tweenScale = labelAnimatorScore.GetComponent<TweenScale> ();
			if (null != tweenScale) {
				tweenScale.ResetToBeginning();
				tweenScale.PlayForward();
			}

			// The "BEST" label appears only while the score is inside the 500 points below the
			// best. With a best of 10,000, a score of 9,600 shows "BEST 10,000", and a later score
			// of 10,000 or more switches the text, plays a sound and hides the label after 3 s. A
			// score that jumps from below that window to the best or beyond never shows the label.
			if (null != musicData && enableCheckBestScore && null != labelBestScore) {
				if (!labelBestScore.enabled) {
					if (value < musicData.bestScore && value > musicData.bestScore - 500) {
						labelBestScore.enabled = true;
						labelBestScore.text = "BEST " + musicData.bestScore.ToString("N0");
					}
				} else {
					if (value >= musicData.bestScore) {
						enableCheckBestScore = false;
						labelBestScore.text = "BREAK BEST SCORE";
						AudioManager.Instance.PlayEffectSound(AudioManager.RES_TYPE.BREAK_BEST, 1.0f, 0.6f);

						TweenAlpha tweenAlpha = labelBestScore.GetComponent<TweenAlpha> ();
						if (null != tweenAlpha) {
							tweenAlpha.ResetToBeginning();
							tweenAlpha.PlayForward();
						}

						Observable.Timer(TimeSpan.FromMilliseconds(3000))
							.Subscribe(_ => {
								labelBestScore.enabled = false;
						}).AddTo(this);
					}
				}
			}
		}).AddTo(this);

		rpPlayCount = new ReactiveProperty<int> (0);
		rpPlayCount.Subscribe (value => {
			// Skips the immediate notification of the initial 0.
			if (0 >= value) return;
			// Runs each time GenerateTile brings a MUSIC_FINISH entry into view, but the bonus
			// coin section is inserted after lastFinishTileData only on the first loop, and only
			// if the music has not already had bonus time.
			if (!playedBonusTime && !musicData.playedBonusTime) {
				playedBonusTime = true;
				playingBonusTime = true;
				SetupBonusTimeTiles(lastFinishTileData, 2.0f, 2.0f);
				gameTopLayer.ShowBonusTime(null);
			}
		}).AddTo(this);
			
		rpStarCount = new ReactiveProperty<int> (-1);
		rpStarCount.Subscribe (value => {
			// The initial -1 is skipped. Because ReactiveProperty notifies only on a change,
			// setting the same step again in PlayGame does not restart the blend.
			if (0 > value) return;
			float gameSpeed = musicData.gameSpeed;

			float secs = singleNoteSecs / gameSpeed;

			// The per-step time reduction is fixed at step 0: one eighth of the gap between the
			// note time at this gameSpeed and a constant, but at least 0.0005. Example:
			// singleNoteSecs 0.4 and gameSpeed 1 give (0.4 - 0.1034) / 8 ≈ 0.0371 s per step.
			if (0 == starStep) {
				float secsGameSpeed8 = 0.103387095f;
				stepSecDnRate = (secs - secsGameSpeed8) / 8.0f;
				stepSecDnRate = Mathf.Max(0.0005f, stepSecDnRate);
			}

			// The current target becomes the blend start, and resetting Interval to 0 lets the
			// play loop lerp toward the new target over starStepPlayDuration.
			scrollPerSecWeightPrevInverse = scrollPerSecWeightInverse;
			scrollPerSecWeightInverseApplied = scrollPerSecWeightInverse;
			scrollPerSecWeightApplied = 1.0f / scrollPerSecWeightInverseApplied;
			scrollPerSecWeightInterval = 0.0f;

			// Continuing the example at step 0: 0.4 - 0.0371 = 0.3629 s, an inverse of about
			// 0.907, so the target is about 10% faster.
			float nextSecs = secs - (starStep + 1) * stepSecDnRate;
			scrollPerSecWeightInverse = nextSecs / singleNoteSecs;

			// From step 8, a cap derived from GameConfig constants replaces the target only when
			// it is smaller than the previous target, so the cap can only speed play up.
			if (8 <= starStep) {
				float max8Secs = GameConfig.CONST_GAME_DIFFICULT_MIN_SPEED / (1.0f + GameConfig.CONST_SPEED_MAX_SPEED_WEIGHT_STEP * (starStep + 1));
				float max8Inverse = max8Secs / singleNoteSecs;
				if (max8Inverse < scrollPerSecWeightPrevInverse) {
					scrollPerSecWeightInverse = max8Inverse;
				}
			}
			// Seconds per single note at the start of this blend.
			currentStepSpeedSec = singleNoteSecs * scrollPerSecWeightPrevInverse;
			gameTopLayer.ShowStars (value);

			// Every star notification at value 3 or more requests one more gift box.
			if (3 <= value) {
				rpGiftboxCount.Value++;
			}
		}).AddTo (this);

		rpBonusTimeCount = new ReactiveProperty<int> (0);
		// GetScrollPos increments this when it consumes the closing empty tile of bonus time. That
		// ends bonus mode, so speed blending and empty-rail misses resume.
		rpBonusTimeCount.Subscribe (value => {
			if (0 >= value) return;
			playingBonusTime = false;
		}).AddTo(this);

		rpGiftboxCount = new ReactiveProperty<int> (0);
		rpGiftboxCount.Subscribe (value => {
			if (0 >= value) return;
			SetupGiftboxTile ();
		}).AddTo(this);
	}

	public void OnToggleRecVideo (UIToggle toggle) {
	}

	public long AddScore (long score) {
		// Scales by the user's difficulty and rounds: 100 at 1.5 gives 150. The scaled amount is
		// returned so callers can show it.
		long realScore = (long)Mathf.Round (score * GameManager.Instance.UserData.gameDifficult);
		rpScore.Value += realScore;
		return realScore;
	}

	public void PrepareGame () {
		NoteList noteList = MidiController.Instance.getNoteList();
		// With no notes, it returns without touching the current tiles or speed.
		if (null == noteList || 0 >= noteList.Count) return;

		analysisInfo = new MidiAnalysisInfo (MidiController.Instance.getAnalysisInfo ());
		singleNoteSecs = (float)analysisInfo.fSingleNoteSecs;

		currentStepSpeedSec = singleNoteSecs;
		// Example: 0.4 s per single note gives 800 units/s and a single-note height of 320.
		scrollPerSec = (float)(320.0 / analysisInfo.fSingleNoteSecs);
		singleNoteHeight = singleNoteSecs * scrollPerSec;

		if (null != labelScrollSpeedSec_Debug) {
			labelScrollSpeedSec_Debug.text = "Star : " + starStep.ToString() + " / Speed : " + currentStepSpeedSec.ToString("N3") + " / " + (scrollPerSecWeightInverse * 100.0f).ToString("N3") + "% (" + (scrollPerSecWeightInverseApplied * 100.0f).ToString("N3") + "%)";
		}

		MidiFileInfo fileInfo = MidiController.Instance.getFileInfo();
		fCurMidiTotalSecs = fileInfo.fTotalSecs;

		// A 45 s song gives 45 s steps, 120 s gives 60 s, and 400 s gives 400 / 5 = 80 s.
		starStepPlayDuration = Mathf.Min(60.0f, fileInfo.fTotalSecs);
		if (300.0f <= fileInfo.fTotalSecs) {
			starStepPlayDuration = fileInfo.fTotalSecs / 5.0f;
		}
		// Interval starts full, so no speed blend runs until the first star notification resets
		// it.
		scrollPerSecWeightInterval = starStepPlayDuration;

		SetNoteList (noteList);

		ReadyGame ();
	}

	public void ReadyGame () {
		gameReadyLayer.gameObject.SetActive(true);

		tileTouchController.EnableTileTouch(true);

		playTimeMidi = 0;
		nPlayLoopCnt = -1;
		// The pre-scroll below converts (scrollPosStartY - heightReadyLayer) into seconds.
		// Example: 300 and 150 at 800 units/s give 0.1875 s of scroll.
		heightReadyLayer = gameReadyLayer.GetComponent<UIWidget>().height;

		GenerateTile ();
		ScrollRail ((scrollPosStartY - heightReadyLayer) / scrollPerSec);
	}

	public void PlayGame () {

		gameReadyLayer.gameObject.SetActive(false);

		tileTouchController.EnableTileTouch(true);

		if (null != toggleAutoPlay) {
			toggleAutoPlay.gameObject.SetActive(false);
		}
		
		// Ensures only one per-frame subscription drives the game.
		if (null != disposablePlay) {
			disposablePlay.Dispose ();
		}

		rpStarCount.Value = starStep;

		disposablePlay = Observable.EveryUpdate ()
			.Subscribe (v => {
				// Outside bonus time, the applied speed is lerped from the previous target to the
				// new one. Example: 1.0 to 0.9 over 60 s is 0.95 after 30 s, a weight of about
				// 1.053.
				if (!playingBonusTime && starStepPlayDuration > scrollPerSecWeightInterval) {
					scrollPerSecWeightInterval = Mathf.Min(starStepPlayDuration, scrollPerSecWeightInterval + deltaTime);
					scrollPerSecWeightInverseApplied = Mathf.Lerp(
						scrollPerSecWeightPrevInverse, scrollPerSecWeightInverse, 
						scrollPerSecWeightInterval / starStepPlayDuration);
					scrollPerSecWeightApplied = 1.0f / scrollPerSecWeightInverseApplied;
				}
				deltaTime = Time.deltaTime * scrollPerSecWeightApplied;

				if (null != labelScrollSpeedSec_Debug && labelScrollSpeedSec_Debug.gameObject.activeSelf) {
					labelScrollSpeedSec_Debug.text = "Star: " + starStep.ToString() + 
						" / Speed: " + currentStepSpeedSec.ToString("N3") + 
						" / " + (scrollPerSecWeightInverse * 100.0f).ToString("N3") + "% (" + (scrollPerSecWeightInverseApplied * 100.0f).ToString("N3") + "%)" +
						" / MSecs: " + playTimeMidi.ToString("N2");
				}
			
				// Keeps MIDI playback rate equal to the scroll weight so the audio stays aligned
				// with the tiles.
				MidiController.Instance.setPlaySpeed( scrollPerSecWeightApplied );
				
				// Order per frame: spawn ahead, then handle the passed front tile, then scroll.
				GenerateTile ();
				RemoveTile ();
				ScrollRail (deltaTime);

				if (autoPlay) {
					AutoPlay();
				}
			});
	}

	public void StopGame () {
		// Ignored when not playing, so a second miss in the same frame does not schedule a second
		// result.
		if (null == disposablePlay) return;

		tileTouchController.EnableTileTouch(false);

		if (null != disposablePlay) {
			disposablePlay.Dispose ();
			disposablePlay = null;
		}

		// The result or continue popup waits 1 s, giving the miss scroll animation time to play.
		Observable.Timer(TimeSpan.FromMilliseconds(1000))
			.Subscribe(v => {

			double recordTime = this.playTimeMidi;
			// The level adds a percentage with integer division: 10,000 at level 5 gives 10,500.
			long recordScore = rpScore.Value * (100 + (int)GameManager.Instance.UserData.level) / 100;
			ResultData resultData = new ResultData(musicData, recordScore, rpStarCount.Value, gameTopLayer.BonusCoinRP.Value, 
			                                       gameTopLayer.GiftboxRP.Value, this.playTimeMidi);
			resultData.PlayedBonusTime = playedBonusTime;
			resultData.analysisInfo = analysisInfo;

			// A continue is offered only after at least one star and only if no continue has been
			// used in this game.
			if (1 <= starStep && 1 > continuePlayCount) {
				// Example: step 2 with 60 s steps gives a target of 180 s. At 150 s played,
				// nextStar is 30, which is within 40, so the time to the next star is shown.
				float minTargetTime = (starStep + 1) * starStepPlayDuration;

				float nextStar = minTargetTime - this.playTimeMidi;

				bool showNextStarStepTime = false;
				if (starStep == 1 && 20 >= nextStar) {
					showNextStarStepTime = true;
				} else if (starStep == 2 && 40 >= nextStar) {
					showNextStarStepTime = true;
				} else if (starStep == 3 && 60 >= nextStar) {
					showNextStarStepTime = true;
				} else if (starStep >= 4) {
					showNextStarStepTime = true;
				}

				PopupManager.Instance.ShowContinueGamePopup(null, starStep, recordTime, minTargetTime, showNextStarStepTime, scrollPerSecWeightApplied,
				                                          	(bool continuePlay) => {
					if (!continuePlay) {
						LobbyController.Instance.ShowResult(resultData);
					} else {
						// Continuing clears finished tiles and inserts a restart tile through
						// PauseGame. The touch controller is re-enabled because StopGame disabled
						// it.
						RemoveUsedTiles ();
						PauseGame ();
						tileTouchController.EnableTileTouch(true);
						continuePlayCount++;
					}
				});	
			} else {
				LobbyController.Instance.ShowResult(resultData);
			}

		}).AddTo(this);
	}

	public void PauseGame () {
		if (null != disposablePlay) {
			disposablePlay.Dispose ();
			disposablePlay = null;
		}
		if (null != disposablePause) {
			disposablePause.Dispose ();
			disposablePause = null;
		}

		// The restart rail is the first non-empty tile's rail shifted by 1 or 2, so it never
		// matches that rail: 3 + 2 gives 1. With no such tile it stays 0.
		int railPos = 0;
		for (int i = 0; i < listPlayTile.Count; i++) {
			if (TileType.EMPTY == listPlayTile[i].tileData.tileType) continue;
			railPos = listPlayTile[i].tileData.railPos;
			railPos = (railPos + UnityEngine.Random.Range(1, 3)) % 4;
			break;
		}

		TileData frontTileData = listTileData[0];
		Tile frontTile = 0 < listPlayTile.Count ? listPlayTile[0] : null;
		TileData tileData = null;
		// Timed one single note before the front tile and flagged REMOVE_NEXT_TIME, so
		// GetScrollPos drops it instead of recycling it into the loop.
		tileData = new TileData (-1, TileType.START, railPos, frontTileData.time - singleNoteSecs, singleNoteSecs);
		tileData.tileSubType = TileSubType.REMOVE_NEXT_TIME;
		availableTouchTileKey = tileData.key;
		listTileData.Insert(0, tileData);
		tileData.tile = MakeTile (tileData, scrollPosCurrent);

		Vector3 localPosition = tileData.tile.transform.localPosition;
		if (null != frontTile) {
			// Placed one note height below the front tile. The front tile's duration is reset so
			// it scrolls through in full again.
			localPosition.y = frontTile.transform.localPosition.y - singleNoteHeight;
			frontTile.tileData.ResetDuration();
		}
		tileData.tile.transform.localPosition = localPosition;
		listPlayTile.Insert (0, tileData.tile);

		// With zero duration, the next forward scroll passes the start tile at once, while
		// backward scroll in GetScrollPos is charged to the tile behind it.
		tileData.duration = 0;
		tileData.remainingDuration = 0;

		// This equals (scrollPosCurrent - scrollPosStartY) - tile y. A positive value means the
		// tile is below the origin line, so the rail is animated back until it sits there. If the
		// tile is more than half a screen above, the rail moves forward until it is half a screen
		// up. The distance is divided by the tile's scales because GetScrollPos multiplies by
		// them.
		float scrollDeltaMove = - tileData.tile.transform.localPosition.y - scrollAnchor.transform.localPosition.y;
		if (0 < scrollDeltaMove) {
			float scrollDeltaSec = scrollDeltaMove / scrollPerSec;
			scrollDeltaSec /= (tileData.timeScale * tileData.scrollScale);
			ScrollRailAnimate (-scrollDeltaSec, 0.5f);
		} else if (-(uiRoot.activeHeight / 2) > scrollDeltaMove) {
			scrollDeltaMove = -tileData.tile.transform.localPosition.y - (scrollAnchor.transform.localPosition.y - (uiRoot.activeHeight/2));
			float scrollDeltaSec = scrollDeltaMove / scrollPerSec;
			scrollDeltaSec /= (tileData.timeScale * tileData.scrollScale);
			ScrollRailAnimate (-scrollDeltaSec, 0.5f);
		}
    }

	public void MissGame (Tile missTile) {
		StopGame ();

		missTile.ShowMissAlpha(true);
		// Tiles sharing a key, the pair of a double note or a bonus coin group, are all dimmed
		// together.
		if (missTile.tileData.duplicate != TileDuplacate.UNKNOWN) {
			List<Tile> listDuplicate = listPlayTile.FindAll(data => {
				return data.tileData.key == missTile.tileData.key;
			});
			foreach (Tile tile in listDuplicate) {
				tile.ShowMissAlpha(true);
			}

		} else {
			missTile.ShowMissAlpha(true);
		}
		MidiController.Instance.miss();

		// A missed tile still above the origin line stays in place; otherwise the rail scrolls
		// back to show it.
		if (missTile.transform.localPosition.y > scrollPosCurrent - scrollPosStartY) {
			return;
		}
		float scrollDeltaMove = - missTile.transform.localPosition.y - scrollAnchor.transform.localPosition.y;
		float scrollDeltaSec = scrollDeltaMove / scrollPerSec;
		scrollDeltaSec /= (missTile.tileData.timeScale * missTile.tileData.scrollScale);
		ScrollRailAnimate (-scrollDeltaSec, 0.5f);
	}

	/// <summary>
	/// Returns the new scroll position and outputs the change. deltaTime is in seconds and is
	/// turned into rail units through each front tile's scales and scrollPerSec, so
	/// remainingDuration is always counted in scaled seconds.
	/// </summary>
	public float GetScrollPos (float deltaTime, out float addScrollPos) {
		addScrollPos = 0.0f;
		if (null == listTileData || 0 >= listTileData.Count) return scrollPosCurrent;

		double currentPlayTime = MidiController.Instance.getCurPlaySecs();
		if (0 <= currentPlayTime && 0 <= nPlayLoopCnt) {
			playTimeMidi = nPlayLoopCnt * fCurMidiTotalSecs + (float)currentPlayTime;

			// Star k is reached 0.1 s before (k + 1) × starStepPlayDuration, so with 60 s steps
			// step 1 starts at 59.9 s.
			if (playTimeMidi >= (starStep + 1) * starStepPlayDuration - .1) {
				starStep++;
				rpStarCount.Value = starStep;
				panelGameUnder.BackgroundEffectStep = starStep + 1;
			}
		}

		float deltaScrollMove = deltaTime;
		while (0 < listTileData.Count) {
			TileData tileData = listTileData [0];
			// MIDDLE duplicates and MISS entries use up no scroll and are dropped without being
			// re-appended, so a coin group costs only its FIRST and LAST entries.
			if (TileDuplacate.MIDDLE == tileData.duplicate || TileType.MISS == tileData.tileType) {
				listTileData.Remove(tileData);
				tileData.Reset();
				continue;
			}
			float deltaScroll = deltaScrollMove * tileData.timeScale * tileData.scrollScale;
			// Backward scroll is charged to the front tile, or to the one behind a START tile, and
			// stops after that single tile.
			if (0 > deltaScroll) {
				if (TileType.START == tileData.tileType && 1 < listTileData.Count) {
					tileData = listTileData[1];
				}
				tileData.remainingDuration -= deltaScroll;
				addScrollPos += deltaScroll * scrollPerSec;

				break;

			} else if (TileType.REPEAT == tileData.tileType || TileType.SPIN == tileData.tileType) {
				// A finished repeat or spin goes straight to the end of the queue. An unfinished
				// one scrolls at its slowed scale only after its bottom passes the slow line;
				// before that it moves at normal speed without using its duration.
				if (tileData.tile.IsCompleted()) {
					listTileData.Remove(tileData);
					tileData.Reset();
					listTileData.Add(tileData);
					continue;

				} else {
					float scrollPosOfTile = tileData.tile.transform.localPosition.y - (scrollPosCurrent - scrollPosStartY + CONST_SLOW_LINE_Y_OFFSET);
					if (0 > scrollPosOfTile) {
						tileData.remainingDuration -= deltaScroll;
						addScrollPos += deltaScroll * scrollPerSec;
					} else {
						deltaScroll = deltaScrollMove;
						addScrollPos += deltaScroll * scrollPerSec;
					}
					break;
				}
			} else {
				// The tile absorbs the whole step. A finished SINGLE has its remainder zeroed so
				// the next frame moves past it.
				if (tileData.remainingDuration >= deltaScroll) {
					tileData.remainingDuration -= deltaScroll;
					addScrollPos += deltaScroll * scrollPerSec;

					if (TileType.SINGLE == tileData.tileType 
					    && null != tileData.tile && tileData.tile.IsCompleted()) {
						tileData.remainingDuration = 0;
					}
					break;
				} else {
					// The tile ends inside this step. Its remaining scroll is added and
					// deltaScrollMove is reduced by remainingDuration × scrollScale for the next
					// tile. Example with scales of 1: a step of 0.05 with 0.02 left adds 0.02 ×
					// scrollPerSec and carries 0.03 forward.
					addScrollPos += tileData.remainingDuration * tileData.timeScale * tileData.scrollScale * scrollPerSec;
					deltaScrollMove -= tileData.remainingDuration * tileData.scrollScale;
					tileData.remainingDuration = 0;
					listTileData.Remove(tileData);
					tileData.Reset();
					// Re-appending passed data is what loops the song; flagged entries such as
					// bonus or restart tiles are gone after one pass.
					if (0 == (tileData.tileSubType & TileSubType.REMOVE_NEXT_TIME)) {
						listTileData.Add(tileData);
					}

					if (TileType.EMPTY == tileData.tileType) {
						if (0 != (tileData.tileSubType & TileSubType.BONUS)) {
							if (0 != (tileData.tileSubType & TileSubType.LAST)) {
								rpBonusTimeCount.Value++;
							}
						}
					}
				}
			}
		}

		return scrollPosCurrent + addScrollPos;
	}

	/// <summary>
	/// Splits a scroll of deltaTime seconds into 0.1 s pieces, one per interval tick of delay /
	/// stepTime milliseconds (0.5 gives 5 ms). Example: -0.35 runs as -0.1, -0.1, then -0.1 plus
	/// the final -0.05 on the third tick.
	/// </summary>
	private void ScrollRailAnimate (float deltaTime, float delay) {
		if (0 == deltaTime) return;

		// A new animation cancels one in progress, and the unfinished part of the old one is
		// dropped.
		if (null != disposableScrollAnimate) {
			disposableScrollAnimate.Dispose ();
		}

		float stepTime = 0.1f;
		int sign = Math.Sign (deltaTime);
		disposableScrollAnimate = Observable
			.Interval (TimeSpan.FromMilliseconds(delay / stepTime))
				.Subscribe (v => {
				float currentDeltaTime = 0;
				if (0 < sign) {
					currentDeltaTime = Mathf.Min (deltaTime, stepTime);
					deltaTime -= currentDeltaTime;
				} else {
					currentDeltaTime = Mathf.Max (deltaTime, -stepTime);
					deltaTime -= currentDeltaTime;
				}

				ScrollRail (currentDeltaTime);

				if (stepTime > Math.Abs (deltaTime)) {
					ScrollRail (deltaTime);
					if (null != disposableScrollAnimate) {
						disposableScrollAnimate.Dispose ();
						disposableScrollAnimate = null;
					}
				}
			});
	}

	private void ScrollRail (float deltaTime) {
		Vector3 localPosition = scrollAnchor.transform.localPosition;
		float addScrollPos = 0;
		scrollPosCurrent = GetScrollPos (deltaTime, out addScrollPos);
		// A growing scroll position lowers the anchor, so tiles move down the screen.
		localPosition.y = -1 * scrollPosCurrent + scrollPosStartY;
		scrollAnchor.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Inserts a one-pass bonus section after baseTileData: an empty lead-in, coin groups until
	/// GameConfig.CONST_SECOND_BONUS_TIME seconds are filled, and an empty tail. Nothing happens if
	/// the base is no longer in the queue.
	/// </summary>
	private void SetupBonusTimeTiles (TileData baseTileData, float startDuration, float endDuration) {
		int baseIndex = listTileData.FindIndex(data => {
			return data == baseTileData;
		});
		if (0 > baseIndex) return;

		baseIndex++;

		int chord = 0;
		float nextSecs = baseTileData.time + baseTileData.duration;
		float sumAddedSecs = 0;
		// The empty lead-in and tail last at least one screen height in seconds: 1280 / 800 = 1.6
		// s, so a requested 2.0 stays 2.0.
		startDuration = Math.Max(uiRoot.activeHeight / scrollPerSec, startDuration);
		endDuration = Math.Max(uiRoot.activeHeight / scrollPerSec, endDuration);

		TileData emptyTileData = new TileData (-1, TileType.EMPTY, -1, nextSecs, startDuration);
		emptyTileData.tileSubType = TileSubType.BONUS | TileSubType.FIRST | TileSubType.REMOVE_NEXT_TIME;
		listTileData.Insert(baseIndex, emptyTileData);
		baseIndex++;

		int coinCount = 0;
		TileData lastTileData = null;
		while (GameConfig.CONST_SECOND_BONUS_TIME > sumAddedSecs) {
			// Each group holds 2 or 3 coins linked as FIRST, MIDDLE and LAST duplicates of the
			// first coin, and each coin adds one single note to the filled time.
			int chordCount = UnityEngine.Random.Range(2, 4);
			chord = UnityEngine.Random.Range(0, 4);

			TileData prevTileData = null;
			for (int j = 0; j < chordCount; j++) {
				lastTileData = new TileData (-1, TileType.COIN, chord, nextSecs, singleNoteSecs);
				lastTileData.tileSubType = TileSubType.BONUS | TileSubType.REMOVE_NEXT_TIME;
				if (0 == j) {
					lastTileData.SetDoubleTile(TileDuplacate.FIRST, null);
					prevTileData = lastTileData;

					if (0 == coinCount) {
						lastTileData.tileSubType |= TileSubType.FIRST;
					}
				} else if (j == chordCount - 1) {
					lastTileData.SetDoubleTile(TileDuplacate.LAST, prevTileData);
				} else {
					lastTileData.SetDoubleTile(TileDuplacate.MIDDLE, prevTileData);
				}

				listTileData.Insert(baseIndex, lastTileData);
				baseIndex++;
				nextSecs += singleNoteSecs;
				sumAddedSecs += singleNoteSecs;

				// Rails move 1 or 2 per coin in groups of two and 1 per coin in groups of three.
				// Example: a start on rail 3 with three coins gives 3, 0, 1.
				int chordMoveAmount = 0;
				if (2 == chordCount) {
					chordMoveAmount = UnityEngine.Random.Range(1, 3);
					chord = (chord + chordMoveAmount) % 4;

				} else if (3 == chordCount) {
					chordMoveAmount = 1;
					chord = (chord + chordMoveAmount) % 4;
				}
			}

			// A group that ends within one note of the limit is flagged LAST. RemoveTile and
			// GetScrollPos react to that flag.
			if (GameConfig.CONST_SECOND_BONUS_TIME <= sumAddedSecs + singleNoteSecs) {
				lastTileData.tileSubType |= TileSubType.LAST;
			}
			coinCount++;
		}

		// The tail is twice endDuration. Consuming it with its BONUS and LAST flags ends bonus
		// mode.
		emptyTileData = new TileData (-1, TileType.EMPTY, -1, nextSecs, endDuration * 2);
		emptyTileData.tileSubType = TileSubType.BONUS | TileSubType.LAST | TileSubType.REMOVE_NEXT_TIME;
		listTileData.Insert(baseIndex, emptyTileData);
	}

	/// <summary>
	/// Inserts a single one-pass empty gap after baseTileData, at least one screen height long in
	/// seconds.
	/// </summary>
	private void SetupEmptyTimeTiles (TileData baseTileData, float duration) {
		int baseIndex = listTileData.FindIndex(data => {
			return data == baseTileData;
		});
		if (0 > baseIndex) return;

		baseIndex++;

		float nextSecs = baseTileData.time + baseTileData.duration;
		duration = Math.Max(uiRoot.activeHeight / scrollPerSec, duration);

		TileData emptyTileData = new TileData (-1, TileType.EMPTY, -1, nextSecs, duration);
		emptyTileData.tileSubType = TileSubType.REMOVE_NEXT_TIME;
		listTileData.Insert(baseIndex, emptyTileData);
	}

	private void SetupGiftboxTile () {
		int tileIndex = -1;
		TileData tileData = null;

		List<TileData> listCandidate = new List<TileData> ();
		double addSecs = 0;
		// Candidates are SINGLE and LONG entries whose running total of durations from the queue
		// front stays within half a star step.
		for (int i = 0; i < listTileData.Count; i++) {
			TileData data = listTileData[i];
			addSecs += data.duration;
			if (addSecs > starStepPlayDuration / 2) {
				break;
			}
			if (data.tileType == TileType.SINGLE || data.tileType == TileType.LONG) {
				listCandidate.Add(data);
			}
		}

		if (0 >= listCandidate.Count) return;

		// The pick avoids the outer fifth at both ends: 10 candidates give Range(2, 8), so an
		// index from 2 to 7. With fewer than 5 candidates, any index can be picked.
		tileIndex = UnityEngine.Random.Range(listCandidate.Count / 5, listCandidate.Count - (listCandidate.Count / 5));

		if (0 > tileIndex) return;

		tileData = listTileData.Find(data => {
			return data == listCandidate[tileIndex];
		});

		if (null != tileData) {
			tileData.haveGiftbox = true;
		}
	}

	private void AutoPlay () {
		if (null == listPlayTile) return;

		// Simulated touches happen at the slow line. Reserved tracks each tile: 0 is untouched, 1
		// is pressed and 2 is released.
		double slowTile = scrollPosCurrent - scrollPosStartY + CONST_SLOW_LINE_Y_OFFSET;
		for (int i = 0, cnt = listPlayTile.Count; i < cnt; i++) {
			Tile tile = listPlayTile [i];
			if (TileType.EMPTY == tile.tileData.tileType) continue;
			if (TileType.MUSIC_FINISH == tile.tileData.tileType) continue;
			if (tile.IsCompleted ()) continue;

			Vector3 localPosition = tile.transform.localPosition;
			double y = localPosition.y;
			double tileHeight = tile.tileData.duration * tile.tileData.timeScale * scrollPerSec;
			double y2 = y + tileHeight;

			if (TileType.SINGLE == tile.tileData.tileType || TileType.LONG == tile.tileData.tileType 
			    || TileType.SLIDE == tile.tileData.tileType || TileType.COIN == tile.tileData.tileType || TileType.GIFTBOX == tile.tileData.tileType) {
				if (2 == tile.Reserved) {
					continue;
				}

				// Press when the tile's bottom reaches the line, release when its top does, and
				// move while it is in between.
				if (y <= slowTile && 0 == tile.Reserved) {
					touchInfoTemp.vtPressHitPoint = tile.transform.position;
					touchInfoTemp.vtMoveHitPoint = tile.transform.position;
					tile.TouchPress(touchInfoTemp);
					tile.Reserved = 1;
				} else if (y2 <= slowTile && 1 == tile.Reserved){
					touchInfoTemp.vtMoveHitPoint = tile.transform.position;
					tile.TouchRelease(touchInfoTemp);
					tile.Reserved = 2;
				} else if (1 == tile.Reserved) {
					touchInfoTemp.vtMoveHitPoint = tile.transform.position;
					tile.TouchMove(touchInfoTemp);
				}

			} else if (TileType.REPEAT == tile.tileData.tileType) {
				if (y < slowTile) {
					// Reserved counts the taps so far. One more tap fires each time the next
					// action slice's start, Reserved × (per-action duration scaled to height),
					// passes the line.
					double durationPerAction = tile.tileData.duration / tile.tileData.actionCount;
					durationPerAction *= tile.tileData.scrollScale;
					double y3 = y + tile.Reserved * durationPerAction * tile.tileData.timeScale * scrollPerSec;
					if (y3 < slowTile) {
						tile.Reserved++;
						touchInfoTemp.vtPressHitPoint = tile.transform.position;
						tile.TouchPress(touchInfoTemp);
					}
				}

			} else if (TileType.SPIN == tile.tileData.tileType) {
				TileRotatingBoard spinTile = tile as TileRotatingBoard;
				if (y < slowTile) {
					double totalDuration = y2 - y;
					double durationPerAction = totalDuration / tile.tileData.actionCount;

					// The spin is driven in proportion to how far the slow line has progressed
					// into the tile, measured in action slices.
					double rotateCount = (slowTile - y) / (durationPerAction * tile.tileData.scrollScale);
					spinTile.FakeRotate(rotateCount * 36.0);
				}
			}
		}
	}

	public void OnToggleAutoPlay (UIToggle toggle) {
		autoPlay = toggle.value;
	}

	public void OnTouchEmptyRail (int rail, Vector3 vtTouch) {
		// Touching an empty rail during bonus time or outside play does nothing. vtTouch.y is
		// compared with tile local y, so it must be in scrollAnchor space.
		if (playingBonusTime || !IsPlay) return;

		for (int i = 0, cnt = listPlayTile.Count; i < cnt; i++) {
			Tile tile = listPlayTile [i];
			if (tile.IsCompleted()) continue;
			TileData tileData = tile.tileData;
			if (TileType.START == tileData.tileType) continue;

			Vector3 localPosition = tile.transform.localPosition;
			float height = tileData.duration * tileData.timeScale * tileData.scrollScale * scrollPerSec;

			// The first unfinished, non-start tile whose span covers the touch height gets a MISS
			// tile beside it on the touched rail, with the same y and height, and the game ends
			// through MissGame.
			if (vtTouch.y >= localPosition.y && vtTouch.y < localPosition.y + height) {
				float duration = height / scrollPerSec;

				TileData touchRailTile = new TileData (
					-1, TileType.MISS, rail, tileData.time, duration);
				listTileData.Insert(0, touchRailTile);
				touchRailTile.tile = MakeTile(touchRailTile, scrollPosCurrent);

				// Zero remaining duration, together with GetScrollPos dropping MISS entries, keeps
				// the miss tile from changing the scroll.
				touchRailTile.remainingDuration = 0;

				localPosition = touchRailTile.tile.transform.localPosition;
				localPosition.y = tile.transform.localPosition.y;
				touchRailTile.tile.transform.localPosition = localPosition;
				listPlayTile.Insert(i, touchRailTile.tile);

				MissGame (touchRailTile.tile);

				break;
			}
		}
	}

	private MemoryPool GetMemoryPool (TileType tileType, int initBufferSize) {
		MemoryPool memoryPool = null;
		if (!dicMemoryPool.TryGetValue (tileType, out memoryPool)) {
			// The type must have a prefab path; the dictionary indexer throws for types such as
			// EMPTY.
			string path = dicPrefabPathname [tileType];
			GameObject prefab = Resources.Load (path) as GameObject;
			memoryPool = new MemoryPool ();
			memoryPool.PrefabObject = prefab;
			memoryPool.Create (initBufferSize, OnCreateTileObject, OnRemoveTileObject);
			dicMemoryPool.Add (tileType, memoryPool);
		}
		return memoryPool;
	}

	public void RemoveInMemoryPool (TileType tileType, GameObject gameObject) {
		MemoryPool memoryPool;
		if (!dicMemoryPool.TryGetValue (tileType, out memoryPool)) {
			return;
		}

		memoryPool.RemoveItem (gameObject);
	}

	private GameObject OnCreateTileObject (MemoryPool memoryPool) {
		GameObject itemObject = null;
		if (null != memoryPool.PrefabObject) {
			itemObject = Instantiate (memoryPool.PrefabObject) as GameObject;
			// Pooled objects wait under tilePool with its layer until MakeTile or MakePrefab
			// reparents them.
			itemObject.layer = tilePool.layer;
			itemObject.transform.parent = tilePool.transform;
		}
		return itemObject;
	}

	private void OnRemoveTileObject (MemoryPool memoryPool, GameObject gameObject) {
		gameObject.transform.parent = tilePool.transform;
		gameObject.SetActive (false);
	}

	private void SetListTileData (List<TileData> list) {
		// Copies the list so later insertions do not change the caller's list, and starts a fresh
		// spawned-tile list.
		listTileData =  new List<TileData> (list);
		listPlayTile = new List<Tile> ();
	}

	private void GenerateTile () {
		// Spawning walks the queue from the front. Each new tile starts where the previous row
		// ended, using its unscaled base height, and spawning stops once the start point passes a
		// screen height above scrollPosCurrent. Because the check uses the previous start point,
		// one tile beyond the top is also made: 320-unit tiles on a 1280 screen spawn at 0 through
		// 1600.
		float heightRailAnchor = scrollPosCurrent + uiRoot.activeHeight;

		TileData tileData = null;
		Vector3 allocPosition = new Vector3 (0, scrollPosCurrent, 0);
		float addHeight = 0;
		for (int i = 0, cnt = listTileData.Count; i < cnt; i++) {
			tileData = listTileData [i];
			if (allocPosition.y <= heightRailAnchor) {
				// Seeing a new spawn of MUSIC_FINISH counts one completed loop and remembers it as
				// the place to insert bonus tiles.
				if (TileType.MUSIC_FINISH == tileData.tileType && lastFinishTileCreateIndex != tileData.CreateIndex) {
					lastFinishTileCreateIndex = tileData.CreateIndex;
					lastFinishTileData = tileData;
					rpPlayCount.Value++; 
				}
				
				if (TileType.EMPTY != tileData.tileType && TileType.MUSIC_FINISH != tileData.tileType && null == tileData.tile) {
					tileData.tile = MakeTile(tileData, allocPosition.y + addHeight);
					listPlayTile.Add (tileData.tile);
				}

				// FIRST and MIDDLE duplicates and MISS tiles do not advance the start point, so a
				// duplicate set shares the row of its LAST tile.
				if (TileDuplacate.FIRST == tileData.duplicate || TileDuplacate.MIDDLE == tileData.duplicate || TileType.MISS == tileData.tileType) {
					continue;
				}

				// An already spawned tile resyncs the start point to its real position; an EMPTY
				// entry only adds its height.
				if (null != tileData.tile) {
					allocPosition = tileData.tile.transform.localPosition;

				} else {
					allocPosition.y += addHeight;
				}

				addHeight = tileData.baseDuration * tileData.baseTimeScale * scrollPerSec;

			} else break;
		}
	}

	/// <summary>
	/// At most one tile is handled per frame: the loop stops at the first tile that misses, is
	/// recycled, or is still waiting to be touched.
	/// </summary>
	private void RemoveTile () {
		if (null == listPlayTile) return;

		double scrollLocalPos = scrollPosCurrent - scrollPosStartY;
		for (int i = 0, cnt = listPlayTile.Count; i < cnt; i++) {
			Tile tile = listPlayTile [i];
			Vector3 localPosition = tile.transform.localPosition;
			double tileHeight = tile.tileData.duration * tile.tileData.timeScale * scrollPerSec;
			double y = localPosition.y + tileHeight;	// 타일의 끝
			double tileMaxY = y;

			// 롱노트이고 활성화 화면보다 더 길면 플레이 범위를 화면끝으로 한다
			if (TileType.LONG == tile.tileData.tileType && tileHeight > uiRoot.activeHeight) {
							tileMaxY = localPosition.y + uiRoot.activeHeight;
			}

			// An unfinished tile whose end drops below the origin line is a miss, except coins and
			// gift boxes, which may pass freely. Example: a 2000-unit long note on a 1280 screen
			// counts as missed once its bottom plus 1280 passes.
			if (tileMaxY < scrollLocalPos && !tile.IsCompleted() && TileType.COIN != tile.tileData.tileType  && TileType.GIFTBOX != tile.tileData.tileType) {
				MissGame(tile);
				break;
			}
			
			// A passed LAST bonus coin triggers the endless-tiles display before the tile goes
			// back to its pool with its effects.
			if (y < scrollLocalPos) {
				if (TileType.COIN == tile.tileData.tileType && 0 != (tile.tileData.tileSubType & TileSubType.BONUS) && 0 != (tile.tileData.tileSubType & TileSubType.LAST)) {
					gameTopLayer.ShowEndlessTiles();
				}
				MemoryPool memoryPool;
				if (dicMemoryPool.TryGetValue (tile.tileData.tileType, out memoryPool)) {
					RemoveEffectsInTile(tile);
					memoryPool.RemoveItem (tile.gameObject);
					listPlayTile.RemoveAt (i);
				}

				break;
			} else if (!tile.IsCompleted()) {
				availableTouchTileKey = tile.tileData.key;
				break;
			}
		}
	}

	/// <summary>
	/// Undims every tile and removes finished, start and miss tiles. Only START and MISS data leave
	/// the queue; finished notes keep their data so they still loop.
	/// </summary>
	void RemoveUsedTiles () {
		if (null == listPlayTile) return;
		List<Tile> listCompleted = new List<Tile> ();

		for (int i = 0, cnt = listPlayTile.Count; i < cnt; i++) {
			Tile tile = listPlayTile [i];
			tile.ShowMissAlpha(false);
			if (tile.IsCompleted() || TileType.START == tile.tileData.tileType || TileType.MISS == tile.tileData.tileType) {
				listCompleted.Add(tile);
			}
		}

		while (0 < listCompleted.Count) {
			Tile tile = listCompleted[0];
			listCompleted.Remove(tile);
			listPlayTile.Remove(tile);

			if (TileType.MISS == tile.tileData.tileType || TileType.START == tile.tileData.tileType) {
				listTileData.Remove(tile.tileData);
			}

			MemoryPool memoryPool;
			if (dicMemoryPool.TryGetValue (tile.tileData.tileType, out memoryPool)) {
				RemoveEffectsInTile(tile);
				memoryPool.RemoveItem(tile.gameObject);
			}
		}
	}

	private Tile MakeTile (TileData tileData, double scrollLocalPosition) {
		// Reuses or creates the pool for the tile's type. Each tile is reset under the scroll
		// anchor before Tile.Init places it from the scroll position, speed and rail offsets.
		MemoryPool memoryPool = GetMemoryPool (tileData.tileType, 20);
		if (null == memoryPool) return null;

		GameObject itemObject = memoryPool.NewItem();
		itemObject.gameObject.SetActive (true);
		Transform itemTransform = itemObject.transform;
		itemTransform.parent = scrollAnchor.transform;
		itemTransform.localPosition = Vector3.zero;
		itemTransform.localRotation = Quaternion.identity;
		itemTransform.localScale = Vector3.one;
		itemObject.layer = scrollAnchor.layer;
		
		Tile tile = itemObject.GetComponent<Tile>();
		tile.Init(tileData, scrollLocalPosition, scrollPerSec, railPosArray);
		
		return tile;
	}

	/// <summary>
	/// The prefab is loaded on every call, but the pool is keyed by tileType, so only the first
	/// prefab given for a type is ever instantiated. Returns null if the prefab is missing.
	/// </summary>
	public GameObject MakePrefab (string prefabPath, TileType tileType, GameObject parent, Vector3 localPosition, bool runTween) {
		MemoryPool memoryPool = null;
		GameObject prefab = null;

		prefab = Resources.Load (prefabPath) as GameObject;
		if (null == prefab) return null;

		if (!dicMemoryPool.TryGetValue (tileType, out memoryPool)) {
			memoryPool = new MemoryPool ();
			memoryPool.PrefabObject = prefab;
			memoryPool.Create (20, OnCreateTileObject, OnRemoveTileObject);
			dicMemoryPool.Add (tileType, memoryPool);
		}

		GameObject itemObject = memoryPool.NewItem();
		itemObject.gameObject.SetActive (true);
		Transform itemTransform = itemObject.transform;
		itemTransform.parent = parent.transform;
		itemTransform.localPosition = localPosition;
		itemTransform.localRotation = Quaternion.identity;
		itemTransform.localScale = Vector3.one;
		itemObject.layer = parent.layer;

		TweenScale tweenScale = itemObject.GetComponent<TweenScale> ();
		TweenAlpha tweenAlpha = itemObject.GetComponent<TweenAlpha> ();
		if (null != tweenScale) {
			tweenScale.ResetToBeginning();
			if (runTween) {
				tweenScale.PlayForward();
			}
		}
		if (null != tweenAlpha) {
			tweenAlpha.ResetToBeginning();
			if (runTween) {
				tweenAlpha.PlayForward();
			}
			// An alpha tween's finish sends the effect back to its pool, and SetOnFinished
			// replaces the handler from any earlier use. Effects without TweenAlpha stay until
			// RemoveEffectsInTile collects them.
			tweenAlpha.SetOnFinished(new EventDelegate(delegate() {
				memoryPool.RemoveItem(itemObject);
			}));
		}

		return itemObject;
	}

	public GameObject MakeTapEffect (GameObject parent, Vector3 localPosition) {
		return MakePrefab (dicPrefabPathname [TileType.TAP_EFFECT], TileType.TAP_EFFECT, parent, localPosition, true);
	}

	public GameObject MakeScoreEffect (GameObject parent, long score, Vector3 fromPosition, Vector3 toPosition) {
		// A null parent falls back to the shared upper effect anchor; the label reads like
		// "+1,234".
		if (null == parent) {
			parent = Instance.upperEffectAnchor;
		}
		GameObject scoreEffect = MakePrefab (dicPrefabPathname [TileType.SCORE_EFFECT], TileType.SCORE_EFFECT, parent, fromPosition, true);
		UILabel scoreLabel = scoreEffect.GetComponent<UILabel> ();
		scoreLabel.text = string.Format ("+{0}", score.ToString ("N0"));
		TweenPosition tweenPosition = scoreEffect.GetComponent<TweenPosition> ();
		if (null != tweenPosition) {
			tweenPosition.ResetToBeginning();
			tweenPosition.from = fromPosition;
			tweenPosition.to = toPosition;
			tweenPosition.PlayForward();
		}
		
		return scoreEffect;
	}

	public GameObject MakeRotatingEffect (GameObject parent, Vector3 localPosition) {
		return MakePrefab (dicPrefabPathname [TileType.ROTATING_EFFECT], TileType.ROTATING_EFFECT, parent, localPosition, true);
	}

	public GameObject MakeDotLightEffect (GameObject parent, Vector3 localPosition) {
		// Dot lights are reset but not played, so their tweens start from the beginning when
		// something else plays them.
		return MakePrefab (dicPrefabPathname [TileType.DOT_LIGHT_EFFECT], TileType.DOT_LIGHT_EFFECT, parent, localPosition, false);
	}

	public void RemoveEffectsInTile (Tile tile) {
		// GetComponentsInChildren also searches the tile itself. Each effect returns to the pool
		// of its own type, and unknown types are skipped.
		TileEffect[] arrayEffect = tile.GetComponentsInChildren<TileEffect> ();
		if (null == arrayEffect || 0 >= arrayEffect.Length) return;

		for (int i = 0, count = arrayEffect.Length; i < count; i++) {
			TileEffect tileEffect = arrayEffect[i];
			RemoveInMemoryPool (tileEffect.tileType, tileEffect.gameObject);
		}
	}

	/// <summary>
	/// actionCount is a signed number of rails to move. Short slides are flipped to stay on rails
	/// 0..3: 1 from rail 3 becomes -1, and 2 from rail 2 or 3 becomes -2. A slide of 3 is forced to
	/// span 0 to 3, starting on the side away from prevRail.
	/// </summary>
	private void SplitSlideNoteData (List<TileData> listTileData, TileData tileData, int prevRail) {
		if (1 == tileData.actionCount) {
			if (3 == tileData.railPos) {
				tileData.actionCount = -1;
			}
		} else if (2 == tileData.actionCount) {
			if (2 <= tileData.railPos) {
				tileData.actionCount = -2;
			}
		} else if (3 == tileData.actionCount) {
			if (3 == prevRail) {
				tileData.railPos = 0;
				tileData.actionCount = 3;

			} else {
				tileData.railPos = 3;
				tileData.actionCount = -3;
			}
		} else {
			// Longer slides become a chain of segments bouncing between rails 0 and 3. Example:
			// rail 1, count 5, 5 s gives 1→3 over 2 s, then 3→0 over 3 s. Only the first segment
			// accepts a play touch, segments link both ways, and the vertical flip alternates. A
			// count of zero or less leaves no segment.
			listTileData.Remove(tileData);
			int key = tileData.key;
			int prePos = tileData.railPos;
			int orgActionCount = tileData.actionCount;
			float time = tileData.time;
			float dur = tileData.duration / Math.Abs(tileData.actionCount);

			int sign = 2 <= tileData.railPos ? -1 : 1;
			
			int cntAction = 0;
			int pos = prePos;
			
			bool flipV = false;

			int firstTile = 0;
			TileData prevSlide = null;

			while (orgActionCount > cntAction) {
				pos = pos + sign;
				cntAction++;
				float duration = Math.Abs(pos - prePos) * dur;
				if (0 == pos) {
					tileData = new TileData (key, TileType.SLIDE, prePos, time, duration);
					tileData.SetActionInfo (pos - prePos, 1);
					tileData.flipV = flipV;
					listTileData.Add (tileData);
					time += duration;
					prePos = pos;
					sign = 1;
					flipV = !flipV;
					tileData.enablePlayTouch = (0 == firstTile) ? true : false;
					firstTile++;
					if (null != prevSlide) {
						prevSlide.nextSlideTileData = tileData;
					}
					tileData.prevSlideTileData = prevSlide;
					prevSlide = tileData;
				} else if (3 == pos) {
					tileData = new TileData (key, TileType.SLIDE, prePos, time, duration);
					tileData.SetActionInfo (pos - prePos, 1);
					tileData.flipV = flipV;
					listTileData.Add (tileData);
					time += duration;
					prePos = pos;
					sign = -1;
					flipV = !flipV;
					tileData.enablePlayTouch = (0 == firstTile) ? true : false;
					firstTile++;
					if (null != prevSlide) {
						prevSlide.nextSlideTileData = tileData;
					}
					tileData.prevSlideTileData = prevSlide;
					prevSlide = tileData;
				} else if (orgActionCount <= cntAction) {
					tileData = new TileData (key, TileType.SLIDE, prePos, time, duration);
					tileData.SetActionInfo (pos - prePos, 1);
					tileData.flipV = flipV;
					listTileData.Add (tileData);
					tileData.enablePlayTouch = (0 == firstTile) ? true : false;
					firstTile++;
					if (null != prevSlide) {
						prevSlide.nextSlideTileData = tileData;
					}
					tileData.prevSlideTileData = prevSlide;
					prevSlide = tileData;
				}
			}
		}
	}

	private void SetNoteList (NoteList noteList) {
		List<TileData> listTileData = new List<TileData> ();

		int cnt = noteList.Count;
		int prevRail = -1;
		float secs = 0f;
		NoteData prevNoteData = null;
		TileType tileType;

		TileData tileData = null;
		// The START tile sits on rail 1 or 2 and ends at time 0. It is removed after its first
		// pass.
		prevRail = UnityEngine.Random.Range(1, 3);
		tileData = new TileData (-1, TileType.START, prevRail, -singleNoteSecs / 1.0f, singleNoteSecs);
		tileData.tileSubType = TileSubType.REMOVE_NEXT_TIME;
		listTileData.Add(tileData);
		secs = tileData.time + tileData.duration;

		int startIndex = 0;
		for (int i = startIndex; i < cnt; i++) {
			NoteData noteData = noteList[i];

			if (NoteType.SINGLE == noteData.type) {
				tileType = TileType.SINGLE;
			} else if (NoteType.LONG == noteData.type) {
				tileType = TileType.LONG;
			} else if (NoteType.REPEAT == noteData.type) {
				tileType = TileType.REPEAT;
			} else if (NoteType.SPIN == noteData.type) {
				tileType = TileType.SPIN;
			} else if (NoteType.SLIDE == noteData.type) {
				tileType = TileType.SLIDE;
			} else {
				continue;
			}

			// Empty filler covers time between notes. Note 0 gets none, so it directly follows the
			// start tile.
			if (i != startIndex && secs < noteData.secs) {
				tileData = new TileData(-1, TileType.EMPTY, -1, secs, noteData.secs - secs);
				listTileData.Add(tileData);
			}

			int nextRail = -1;
			if (null != prevNoteData) {
				// Rail rules: two doubles in a row shift by 1, a single after a double shifts by
				// ±1, a note after a repeat goes to edge rail 0 or 3, a double after a single
				// shifts by 1, and otherwise a random rail different from the previous one is
				// chosen.
				if (true == prevNoteData.bDouble) {
					if (true == noteData.bDouble) {
						nextRail = (prevRail + 1) % 4;
					} else {
						nextRail = 0 == (UnityEngine.Random.Range(0, 2)) ? (prevRail + 1) % 4 : (prevRail + 3) % 4;
					}
					
				} else if (NoteType.REPEAT == prevNoteData.type) {
					nextRail = 0 == (UnityEngine.Random.Range(0, 2)) ? 0 : 3;
				} else {
					if (true == noteData.bDouble) {
						nextRail = (prevRail + 1) % 4;
					}
				}
			}

			if (0 > nextRail) {
				nextRail = UnityEngine.Random.Range(0, 4);
				if (prevRail == nextRail) {
					nextRail = (nextRail + 1) % 4;
				}
			}

			tileData = new TileData (i, tileType, nextRail, noteData.secs, noteData.dur);
			listTileData.Add(tileData);
			if (0 == i) {
				tileData.tileSubType = TileSubType.FIRST;
			}
			
			if (TileType.REPEAT == tileType) {
				// The repeat's action scale is 400 units over its height: 2 s at 800 units/s gives
				// 400 / 1600 = 0.25. Spins use 800, and both scroll at 0.3 scale.
				float scrollScale = 400.0f / (tileData.duration * scrollPerSec);
				tileData.SetActionInfo(noteData.infoCnt, scrollScale);
				tileData.SetScrollScale(0.3f);
			} else if (TileType.SPIN == tileType) {
				float scrollScale = 800.0f / (tileData.duration * scrollPerSec);
				tileData.SetActionInfo(noteData.infoCnt, scrollScale);
				tileData.SetScrollScale(0.3f);
			} else if (TileType.SLIDE == tileType) {
				tileData.SetActionInfo(noteData.infoCnt, 1.0f);
				SplitSlideNoteData(listTileData, tileData, prevRail);
				// Splitting may replace the slide with segments, so the last list entry is used
				// for the following timing and rail.
				tileData = listTileData[listTileData.Count - 1];
			}
			
			if (TileType.SINGLE == tileType || TileType.LONG == tileType) {
				if (true == noteData.bDouble) {
					// The second tile of a double sits two rails over, such as 1 and 3, and is
					// linked as LAST to the first.
					nextRail = (nextRail + 2) % 4;
    					
					TileData firstTileData = tileData;
					firstTileData.SetDoubleTile(TileDuplacate.FIRST, null);
					
					tileData = new TileData (i, tileType, nextRail, noteData.secs, noteData.dur);
					tileData.SetDoubleTile(TileDuplacate.LAST, firstTileData);
					listTileData.Add(tileData);
				}
			}

			if (TileType.SLIDE != tileType) {
				prevRail = tileData.railPos;
			} else {
				// After a slide, the previous rail is its end rail.
				prevRail = tileData.railPos + tileData.actionCount;
			}
			prevNoteData = noteData;
			secs = tileData.time + tileData.duration;
		}
		
		// Two notes of empty tail and a zero-length MUSIC_FINISH marker close the loop.
		// GenerateTile counts loops by that marker.
		TileData lastTileData = listTileData[listTileData.Count - 1];
		TileData emptyTileData = new TileData (-1, TileType.EMPTY, -1, lastTileData.time + lastTileData.duration, singleNoteSecs * 2.0f);
		emptyTileData.tileSubType = TileSubType.LAST;
		listTileData.Add(emptyTileData);
		TileData finishTileData = new TileData (-1, TileType.MUSIC_FINISH, -1, emptyTileData.time + emptyTileData.duration, 0);
		listTileData.Add(finishTileData);
		
		
		SetListTileData(listTileData);
	}

	/// <summary>
	/// Builds a small synthetic note list with 0.4 s single notes and 5 s star steps, then runs the
	/// same SetNoteList and ReadyGame path without reading MidiController.
	/// </summary>
	public void PrepareTestTile () {
		singleNoteSecs = 0.4f;
		scrollPerSec = 320.0f / singleNoteSecs;
		singleNoteHeight = singleNoteSecs * scrollPerSec;

		NoteList noteList = new NoteList ();

		float secs = 0.0f;
		float dur = singleNoteSecs;

		int cnt = 0;
		NoteType noteType = NoteType.SINGLE;
		for (; cnt < 3 ; cnt++) {
			noteType = NoteType.SINGLE;
			int type = UnityEngine.Random.Range(0, 10);
			if (0 == type) noteType = NoteType.LONG;
			else if (1 == type) noteType = NoteType.SLIDE;
			else if (2 == type) noteType = NoteType.REPEAT;
			else if (3 == type) noteType = NoteType.SPIN;

			noteType = NoteType.LONG;
			if (0 == cnt % 2) {
				noteType = NoteType.LONG;
			}

			switch (noteType) {
				case NoteType.SINGLE : dur = singleNoteSecs; break;
				case NoteType.SLIDE : dur = singleNoteSecs * 10f; break;
				case NoteType.LONG : dur = 5.0f; break;
				case NoteType.REPEAT : dur = 3.0f; break;
				case NoteType.SPIN : dur = 5.0f; break;
			}

			int rail = UnityEngine.Random.Range(0, 4);
			NoteData noteData = new NoteData();
			noteData.type = noteType;
			noteData.bDouble = false;
			noteData.secs = secs;
			noteData.dur = dur;
			noteData.infoCnt = 0;
			
			noteList.Add(noteData);
			
			if (NoteType.REPEAT == noteType) {
				noteData.infoCnt = 5;
			} else if (NoteType.SPIN == noteType) {
				noteData.infoCnt = 50;
			} else if (NoteType.SLIDE == noteType) {
				noteData.infoCnt = 10;
			}
			if (NoteType.SINGLE == noteType || NoteType.LONG == noteType) {
				int ran = UnityEngine.Random.Range(0, 3);
				ran = 1;
				if (0 == ran) {
					noteData.bDouble = true;
					cnt++;
					rail = (rail + 2) % 4;
					NoteData noteData2 = new NoteData();
					noteData2.type = noteType;
					noteData2.bDouble = true;
					noteData2.secs = secs;
					noteData2.dur = dur;
					noteData2.infoCnt = 0;
				}
			}
			
			// Notes are placed back to back, so SetNoteList inserts no gaps between them.
			secs += dur;
		}

		starStepPlayDuration = 5;
		scrollPerSecWeightInterval = starStepPlayDuration;
		
		SetNoteList (noteList);

		ReadyGame ();
	}
}
