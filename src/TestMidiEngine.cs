/*
 * Test harness for the MidiController singleton, driven by three UI buttons: the first opens a
 * fixed file from the documents path, runs analysis and sets speed 1.0, the second toggles full
 * repeat playback, and the third feeds simulated touches one click at a time. The second and third
 * share a cursor of note index and sub-touch count, which stopping playback resets to zero.
 */
using UnityEngine;

public class TestMidiEngine : MonoBehaviour {
	/// <summary>
	/// Index of the next note to touch; advances once per SINGLE, LONG or SLIDE note and once per
	/// completed REPEAT or SPIN note.
	/// </summary>
	private int nNoteIdx = 0;
	/// <summary>
	/// Touches already sent for the current REPEAT or SPIN note.
	/// </summary>
	private int nSubCount = 0;

	void Start () {
	}

	public void OnClickTest1() {

		string url = Util.GetDocumentsPath () + "22.mid";
		// If the file fails to open, analysis is not attempted.
		if( !Singleton<MidiController>.Instance.open(url) ) {
			return ;
		}

		MidiFileInfo fi = Singleton<MidiController>.Instance.getFileInfo();
		string strLog = string.Empty;
		if ( fi.nBeatCnt > 1 ) {
			strLog = "(변박자)";
		}

		if( !Singleton<MidiController>.Instance.analysis(true, true, true, true, true) ) {
			return ;
		}

		MidiAnalysisInfo ai = Singleton<MidiController>.Instance.getAnalysisInfo();

		Singleton<MidiController>.Instance.setPlaySpeed (1.0f);
	}
	public void OnClickTest2() {
		if ( Singleton<MidiController>.Instance.isPlaying() ) {
			Singleton<MidiController>.Instance.stop();
			nNoteIdx = 0;
			nSubCount = 0;
		}
		else {
			Singleton<MidiController>.Instance.playAllRepeat();
		}
	}

	public void OnClickTest3() { // 단일 판정 비교 테스트
		if ( Singleton<MidiController>.Instance.isAllRepeatPlaying() ) {
			return ;
		}

		NoteList miNote = Singleton<MidiController>.Instance.getNoteList();
		if ( nNoteIdx >= miNote.Count ) {
			return ;
		}

		NoteData data = miNote[nNoteIdx];
		switch (data.type) {
		case NoteType.SINGLE:
		case NoteType.LONG:
		case NoteType.SLIDE:
			Singleton<MidiController>.Instance.playTouch(nNoteIdx, 0);
			// A double note sends a second touch with the same index and sub-index 0.
			if ( data.bDouble ) {
				Singleton<MidiController>.Instance.playTouch(nNoteIdx, 0);
			}
			nNoteIdx++;
			break;
		case NoteType.REPEAT:
		case NoteType.SPIN:
			bool bTouch = Singleton<MidiController>.Instance.playTouch (nNoteIdx, nSubCount);

			nSubCount++;
			// With infoCnt 3 the clicks send sub-touches 0, 1 and 2, and the third click moves on
			// to the next note with the count back at 0.
			if ( nSubCount >= data.infoCnt ) {
				nNoteIdx++;
				nSubCount = 0;
			}

			break;
		}
	}

	protected void Update() {
		if ( ! Singleton<MidiController>.Instance.isPlaying() ) {
			return ;
		}
	}
}
