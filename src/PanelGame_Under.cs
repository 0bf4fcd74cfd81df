/*
 * Animates the game background by step. Each change to BackgroundEffectStep fades three texture
 * layers to a hue-rotated palette over about one second, speeds up two UV scrollers and enables
 * more particle systems as the step rises. A running fade is held in disposableColor so that a new
 * step can cancel it and carry on from the colours on screen.
 */
using System;
using UnityEngine;
using UniRx;

public class PanelGame_Under : MonoBehaviour {
	public Color colorBase = Color.white;

	public float scrollSpeed;

	public UITexture textureLayer1;
	public UITexture textureLayer2;
	public UITexture textureLayer3;

	public UVAnimate textureUVAnimate1;
	public UVAnimate textureUVAnimate2;

	public ParticleSystem particleSystem0;
	public ParticleSystem particleSystem1;
	public ParticleSystem particleSystem2;
	public ParticleSystem particleSystem3;

	private int backgroundEffectStep = 0;
	public int BackgroundEffectStep {
		get { return backgroundEffectStep; }
		// Assigning the same value does nothing; only a change restarts the fade and effects.
		set {
			if(backgroundEffectStep != value) {
				backgroundEffectStep = value;
				UpdateBackgroundEffect ();
			}
		}
	}

	private Color[][] bgColorStep = new Color[][] {
		new Color[] { new Color32(75, 164, 239, 255), new Color32(158, 228, 224, 255), new Color32(229, 249, 255, 255) },
		new Color[] { new Color32(201, 142, 246, 255), new Color32(236, 189, 255, 200), new Color32(248, 229, 252, 200) },
		new Color[] { new Color32(246, 145, 142, 255), new Color32(255, 189, 190, 200), new Color32(252, 229, 235, 200) },
	};

	Color[] colorCurrent = new Color[3];

	IDisposable disposableColor;

	// Use this for initialization
	void Start () {
		colorCurrent [0] = GetBGColorStep (0, 0);
		colorCurrent [1] = GetBGColorStep (0, 1);
		colorCurrent [2] = GetBGColorStep (0, 2);

		textureLayer1.color = colorCurrent [0];
		textureLayer2.color = colorCurrent [1];
		textureLayer3.color = colorCurrent [2];

		UpdateBackgroundEffect ();
	}

	private Color GetBGColorStep_Old(int index, int layer) {
		index = Math.Max (0, Math.Min (bgColorStep.Length - 1, index));
		layer = Math.Max (0, Math.Min (bgColorStep[index].Length - 1, layer));

		return bgColorStep [index] [layer];
	}

	/// <summary>
	/// Rotates each layer's base hue by 30° per index, with fixed saturation and value. For layer
	/// 0, index 0 gives 207° and index 6 gives (207 + 180) % 360 = 27°. The integer modulo is taken
	/// before dividing by 360. Any layer other than 0 to 2 yields white.
	/// </summary>
	private Color GetBGColorStep(int index, int layer) {
		if(layer == 0) {
			return Color.HSVToRGB((207 + index * 30) % 360 / 360.0f, 0.69f, 0.94f);
		} else if(layer == 1) {
			return Color.HSVToRGB((191 + index * 30) % 360 / 360.0f, 0.35f, 0.96f);
		} else if(layer == 2) {
			return Color.HSVToRGB((192 + index * 30) % 360 / 360.0f, 0.11f, 1.0f);
		}
		return Color.white;
	}

	private void UpdateBackgroundEffect() {
		// Capturing the on-screen colours as the new start keeps a mid-fade step change from
		// jumping.
		if (null != disposableColor) {
			colorCurrent[0] = textureLayer1.color;
			colorCurrent[1] = textureLayer2.color;
			colorCurrent[2] = textureLayer3.color;

			disposableColor.Dispose();
			disposableColor = null;
		}

		float interval = 1f / 50f;
		// Steps 0 and 1 both use palette 0, and step 3 uses palette 2.
		int colorStep = Math.Max (0, backgroundEffectStep - 1);
		disposableColor = Observable.Interval (TimeSpan.FromSeconds (interval))
			.Subscribe (v => {
				// Interval counts ticks from 0, one every 0.02 s, so value reaches 1 at tick 50,
				// about a second in. The clamp makes the final frame land exactly on the target,
				// after which the subscription ends itself.
				float value = Mathf.Min(1f, interval * v);

				textureLayer1.color = Color.Lerp(colorCurrent[0], GetBGColorStep(colorStep, 0), value);
				textureLayer2.color = Color.Lerp(colorCurrent[1], GetBGColorStep(colorStep, 1), value);
				textureLayer3.color = Color.Lerp(colorCurrent[2], GetBGColorStep(colorStep, 2), value);

				if(1f <= value) {
					colorCurrent[0] = GetBGColorStep(colorStep, 0);
					colorCurrent[1] = GetBGColorStep(colorStep, 1);
					colorCurrent[2] = GetBGColorStep(colorStep, 2);

					disposableColor.Dispose();
					disposableColor = null;
				}
			});

		textureUVAnimate1.yTimeScale = (backgroundEffectStep + 1) * 0.04f;
		textureUVAnimate2.yTimeScale = (backgroundEffectStep + 1) * 0.08f;

		// System 0 runs for every non-negative step at a speed of 0.5 + 0.5 × step. Systems 1, 2
		// and 3 switch on from steps 2, 3 and 4, and each uses (step - 2), so at step 4 all three
		// run at 1.5.
		if(0 <= backgroundEffectStep) {
			particleSystem0.gameObject.SetActive(true);
			var main = particleSystem0.main;
			main.simulationSpeed = 0.5f + backgroundEffectStep * 0.5f;
		}

		if(2 <= backgroundEffectStep) {
			particleSystem1.gameObject.SetActive(true);
			var main = particleSystem1.main;
			main.simulationSpeed = 0.5f + (backgroundEffectStep - 2) * 0.5f;
		} else {
			particleSystem1.gameObject.SetActive(false);
		}

		if(3 <= backgroundEffectStep) {
			particleSystem2.gameObject.SetActive(true);
			var main = particleSystem2.main;
			main.simulationSpeed = 0.5f + (backgroundEffectStep - 2) * 0.5f;
		} else {
			particleSystem2.gameObject.SetActive(false);
		}

		if(4 <= backgroundEffectStep) {
			particleSystem3.gameObject.SetActive(true);
			var main = particleSystem3.main;
			main.simulationSpeed = 0.5f + (backgroundEffectStep - 2) * 0.5f;
		} else {
			particleSystem3.gameObject.SetActive(false);
		}
	}
}
