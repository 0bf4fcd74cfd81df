/*
 * Experiments with UniRx operators, logging results to the Unity console. Start runs the
 * CombineLatest experiment; the other methods cover concatenation, delayed timers and filtered
 * intervals, coroutine bridging, double-click buffering and a reactive score with a running
 * maximum and debounced output.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UniRx;
using  UniRx.Triggers;

public class TestWebView : MonoBehaviour {
	void Start () {
		CombineLatestTest ();
	}


	void CombineLatestTest() {

		var timer1 = Observable.Timer (TimeSpan.FromSeconds (1));
		var timer2 = Observable.Timer (TimeSpan.FromSeconds (2));

		// CombineLatest emits only after both timers have fired, so about two seconds in it logs
		// one list holding each timer's single value 0.
		Observable.CombineLatest (new IObservable<long>[]{ timer1, timer2 })
			.Subscribe( v => {
			foreach( var i in v ) {
				Debug.Log("CombineLatest Timer : "+i);
			}
		});
	}

	void ConcatTest() {
		var timer1 = Observable.Timer (TimeSpan.FromSeconds (1));
		var timer2 = Observable.Timer (TimeSpan.FromSeconds (2));

		// Concat subscribes to the second timer only after the first completes, so the two 0
		// values log at about 1 and 3 seconds.
		timer1.Concat (timer2)
			.Subscribe( v => {
			Debug.Log("Concat Timer : "+v);
		});

	}

	void IntervalTest() {
		Observable.Timer (TimeSpan.FromSeconds (1))
			.Delay( TimeSpan.FromSeconds (1) )
				.Subscribe( v => {
					Debug.Log("Timer : "+v);
				});

		// Skip drops the first tick 0, so ticks 1, 2, 3 become 101, 102, 103 and only even results
		// such as 102 and 104 are logged.
		Observable.Interval (TimeSpan.FromSeconds (1))
				.Skip( 1 )
				.Select( v => v + 100 )
				.Where( v => 0 == v % 2 )
				.Subscribe( v => {
					Debug.Log("Interval : "+v);
				});

		this.UpdateAsObservable ()
			.Take( 5 )
				.Subscribe( v => {
					Debug.Log("MouseDpwn : "+v);
				});

	}

	IEnumerator CoroutineTest() {
		yield return new WaitForSeconds( 1 );

		int v = 0;
		yield return Observable.Range (1, 10).StartAsCoroutine (x => v = x);
		Debug.Log (v);

		yield return new WaitForSeconds( 3 );

		yield return Observable.Return (100).StartAsCoroutine (x => v = x);
		Debug.Log (v);
	}

	void MouseDoubleClickTest() {

		IObservable<long> mouseDownStream = null;
		mouseDownStream = Observable.EveryUpdate ()
				.Where( v => {
					return Input.GetMouseButtonDown (0);
				});

		mouseDownStream
				.Buffer( mouseDownStream.Throttle( System.TimeSpan.FromMilliseconds (250.0f) ) )
				.Where( v => 2 <= v.Count )
				.Subscribe (v => {
					Debug.Log("v? : "+v);
				});
	}

	void ScoreTest() {
		var score = new ReactiveProperty<int> (0);

		score.Subscribe (v => Debug.Log ("score : " + v));

		// Scan seeded with int.MinValue keeps a running maximum; since ReactiveProperty emits its
		// current value on subscribe, it logs 0, 100, 100, 190, 190 for the assignments below.
		var best = score.Scan (int.MinValue, Mathf.Max);
		best.Subscribe (v => Debug.Log ("best score : " + v));

		// Throttle passes a value only after 500 ms with no newer one, so the quick assignments
		// below yield just 80.
		var scoreDelayed = score.Throttle (System.TimeSpan.FromMilliseconds (500));
		scoreDelayed.Subscribe(v => Debug.Log ("scoreDelayed : " + v));

		score.Value = 100;
		score.Value = 90;
		score.Value = 190;
		score.Value = 80;
	}
}
