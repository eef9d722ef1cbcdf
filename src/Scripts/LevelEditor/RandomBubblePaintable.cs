/*
 * Paint tool that turns board cells into randomizable colored bubbles and edits the shared
 * ColorRandomizer through its panel. Init must be called with the randomizer: it fills the fields,
 * subscribes to the randomizer's change events and the panel's edit events, and hands the
 * randomizer to the two complement paints. Weights travel both ways, since an edit sets a weight
 * on the randomizer and each weight change event writes the text back. The complement paints are
 * shown only while the method is PER_DRAW.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor {

	public class RandomBubblePaintable : BubblePaintable {

		public InputField blueInputField;
		public InputField redInputField;
		public InputField greenInputField;
		public InputField yellowInputField;
		public InputField purpleInputField;
		public InputField tealInputField;
		public Button randomMethodButton;
		public Text randomMethodButtonText;

		/// <summary>
		/// Two complement paints set up in Init with the same randomizer and shown only while the
		/// method is PER_DRAW.
		/// </summary>
		public RandomComplementBubblePaintable randomComplementOnce;
		public RandomComplementBubblePaintable randomComplementEach;

		public ColorRandomizer colorRandomizer;


		public void Init (ColorRandomizer colorRandomizer) {
			this.colorRandomizer = colorRandomizer;
			// UpdateText reads from colorRandomizer, so the field has to be assigned before this
			// call.
			UpdateText ();
			this.colorRandomizer.RandomMethodChangedEvent += OnRandomMethodChanged;
			this.colorRandomizer.BlueRandomWeightChangedEvent += OnBlueRandomWeightChanged;
			this.colorRandomizer.RedRandomWeightChangedEvent += OnRedRandomWeightChanged;
			this.colorRandomizer.GreenRandomWeightChangedEvent += OnGreenRandomWeightChanged;
			this.colorRandomizer.YellowRandomWeightChangedEvent += OnYellowRandomWeightChanged;
			this.colorRandomizer.PurpleRandomWeightChangedEvent += OnPurpleRandomWeightChanged;
			this.colorRandomizer.TealRandomWeightChangedEvent += OnTealRandomWeightChanged;

			blueInputField.onEndEdit.AddListener (OnBlueEndEdit);
			redInputField.onEndEdit.AddListener (OnRedEndEdit);
			greenInputField.onEndEdit.AddListener (OnGreenEndEdit);
			yellowInputField.onEndEdit.AddListener (OnYellowEndEdit);
			purpleInputField.onEndEdit.AddListener (OnPurpleEndEdit);
			tealInputField.onEndEdit.AddListener (OnTealEndEdit);
			randomMethodButton.onClick.AddListener (OnRandomMethodClicked);

			randomComplementOnce.Init (colorRandomizer);
			randomComplementEach.Init (colorRandomizer);
			randomComplementOnce.gameObject.SetActive (this.colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
			randomComplementEach.gameObject.SetActive (this.colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
		}


		/// <summary>
		/// Randomizer events are left only if Init assigned a randomizer; the panel listeners are
		/// removed either way.
		/// </summary>
		private void OnDestroy () {
			if (colorRandomizer != null) {
				colorRandomizer.RandomMethodChangedEvent -= OnRandomMethodChanged;
				colorRandomizer.BlueRandomWeightChangedEvent -= OnBlueRandomWeightChanged;
				colorRandomizer.RedRandomWeightChangedEvent -= OnRedRandomWeightChanged;
				colorRandomizer.GreenRandomWeightChangedEvent -= OnGreenRandomWeightChanged;
				colorRandomizer.YellowRandomWeightChangedEvent -= OnYellowRandomWeightChanged;
				colorRandomizer.PurpleRandomWeightChangedEvent -= OnPurpleRandomWeightChanged;
				colorRandomizer.TealRandomWeightChangedEvent -= OnTealRandomWeightChanged;
			}
			blueInputField.onEndEdit.RemoveListener (OnBlueEndEdit);
			redInputField.onEndEdit.RemoveListener (OnRedEndEdit);
			greenInputField.onEndEdit.RemoveListener (OnGreenEndEdit);
			yellowInputField.onEndEdit.RemoveListener (OnYellowEndEdit);
			purpleInputField.onEndEdit.RemoveListener (OnPurpleEndEdit);
			tealInputField.onEndEdit.RemoveListener (OnTealEndEdit);
			randomMethodButton.onClick.RemoveListener (OnRandomMethodClicked);
		}


		private void OnRandomMethodChanged (RandomMethod randomMethod) {
			// Reads the randomizer's current method rather than the argument and upper-cases its
			// name for the button label.
			randomMethodButtonText.text = colorRandomizer.randomMethod.ToString ().ToUpper ();
			randomComplementOnce.gameObject.SetActive (colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
			randomComplementEach.gameObject.SetActive (colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
		}


		private void OnBlueRandomWeightChanged (float value) {
			// Adding string.Empty turns the float into its default text, so 0.5f shows as "0.5".
			blueInputField.text = value + string.Empty;
		}


		private void OnRedRandomWeightChanged (float value) {
			redInputField.text = value + string.Empty;
		}


		private void OnGreenRandomWeightChanged (float value) {
			greenInputField.text = value + string.Empty;
		}


		private void OnYellowRandomWeightChanged (float value) {
			yellowInputField.text = value + string.Empty;
		}


		private void OnPurpleRandomWeightChanged (float value) {
			purpleInputField.text = value + string.Empty;
		}


		private void OnTealRandomWeightChanged (float value) {
			tealInputField.text = value + string.Empty;
		}


		/// <summary>
		/// float.TryParse uses the current culture, so the accepted decimal separator follows the
		/// system settings. A failed parse assigns the weight its own current value, leaving the
		/// stored weight unchanged.
		/// </summary>
		private void OnBlueEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.blueRandomWeight = value;
			} else {
				colorRandomizer.blueRandomWeight = colorRandomizer.blueRandomWeight;
			};
		}


		private void OnRedEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.redRandomWeight = value;
			} else {
				colorRandomizer.redRandomWeight = colorRandomizer.redRandomWeight;
			};
		}


		private void OnGreenEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.greenRandomWeight = value;
			} else {
				colorRandomizer.greenRandomWeight = colorRandomizer.greenRandomWeight;
			};
		}


		private void OnYellowEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.yellowRandomWeight = value;
			} else {
				colorRandomizer.yellowRandomWeight = colorRandomizer.yellowRandomWeight;
			};
		}


		private void OnPurpleEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.purpleRandomWeight = value;
			} else {
				colorRandomizer.purpleRandomWeight = colorRandomizer.purpleRandomWeight;
			};
		}


		private void OnTealEndEdit (string text) {
			float value;
			if (float.TryParse (text, out value)) {
				colorRandomizer.tealRandomWeight = value;
			} else {
				colorRandomizer.tealRandomWeight = colorRandomizer.tealRandomWeight;
			};
		}


		private void OnRandomMethodClicked () {
			// Only PER_LEVEL switches to PER_DRAW; any other method switches to PER_LEVEL.
			if (colorRandomizer.randomMethod == RandomMethod.PER_LEVEL) {
				colorRandomizer.randomMethod = RandomMethod.PER_DRAW;
			} else {
				colorRandomizer.randomMethod = RandomMethod.PER_LEVEL;
			}
			// Visibility is set here directly as well as in the method change handler.
			randomComplementOnce.gameObject.SetActive (colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
			randomComplementEach.gameObject.SetActive (colorRandomizer.randomMethod == RandomMethod.PER_DRAW);
		}


		public void UpdateText () {
			blueInputField.text = colorRandomizer.blueRandomWeight + string.Empty;
			redInputField.text = colorRandomizer.redRandomWeight + string.Empty;
			greenInputField.text = colorRandomizer.greenRandomWeight + string.Empty;
			yellowInputField.text = colorRandomizer.yellowRandomWeight + string.Empty;
			purpleInputField.text = colorRandomizer.purpleRandomWeight + string.Empty;
			tealInputField.text = colorRandomizer.tealRandomWeight + string.Empty;
			randomMethodButtonText.text = colorRandomizer.randomMethod.ToString ().ToUpper ();
		}


		/// <summary>
		/// An empty cell gets a new bubble from GetBubble, set up as randomizable but not as a
		/// complement. On an occupied cell each entry is reused if it is exactly a ColoredBubble or
		/// a layer bubble and is otherwise replaced by a new bubble. Reused bubbles are changed in
		/// place; only new ones are stored with SetCell.
		/// </summary>
		public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition) {
			var cells = levelEditor.board.GetCells (gridPosition);
			if (cells == null || cells.Count == 0) {
				var coloredBubble = GetBubble (levelEditor) as ColoredBubble;
				if (coloredBubble == null) {
					// Stops here without touching the board when GetBubble gives nothing usable as
					// a ColoredBubble.
					LogIt.Error (this, "Cannot add bubble to the board. Received a null coloredBubble.");
					return;
				}
				coloredBubble.isRandomizable = true;
				coloredBubble.colorRandomizer = colorRandomizer;
				coloredBubble.randomType = colorRandomizer.randomType;
				coloredBubble.isRandomComplement = false;
				coloredBubble.randomComplementMethod = RandomComplementMethod.Never;
				coloredBubble.Normalize ();
				SetCell (levelEditor.board, gridPosition, coloredBubble);
			} else {
				foreach (var cell in cells) {
					var bubble = cell as ColoredBubble;
					// A ColoredBubble subclass that is not a layer is dropped here so that a fresh
					// bubble takes its place; cells that are not ColoredBubble at all are already
					// null.
					if (bubble != null && !bubble.GetType ().Equals (typeof(ColoredBubble)) && !bubble.isLayer) {
						bubble = null;
					}
					if (bubble == null) {
						bubble = GetBubble (levelEditor) as ColoredBubble;
					}
					if (bubble == null) {
						LogIt.Error (this, "null coloredBubble. Cannot randomize it.");
						// Skips only this cell; the remaining cells at the position are still
						// handled.
						continue;
					}
					// The bubble takes the randomizer's current randomType and has its complement
					// setting cleared, so a complement bubble painted over becomes a plain random
					// bubble.
					bubble.isRandomizable = true;
					bubble.colorRandomizer = colorRandomizer;
					bubble.randomType = colorRandomizer.randomType;
					bubble.isRandomComplement = false;
					bubble.randomComplementMethod = RandomComplementMethod.Never;
					bubble.Normalize ();
					// Only a bubble made in this loop differs from its cell and needs storing at
					// gridPosition.
					if (cell != bubble) {
						SetCell (levelEditor.board, gridPosition, bubble);
					}
				}
			}
		}
	}
}
