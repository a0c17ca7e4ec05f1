/*
 * Tracks elevator state as bit flags, drives a cabin door and a floor door together, and shows a
 * chosen level number. Switch_Door sets the busy flag and starts a routine that moves both doors,
 * then clears busy only after both report idle. Level_Select shows a UI document with a slider and
 * buttons, and confirm writes the slider value to the display.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class Elevator_Handle : MonoBehaviour {
	[System.Flags]
	public	enum State {
		none	= 0,
		power	= 1,
		open	= 2,
		moving	= 4,
		locked	= 8,
		busy	= 16,
		broken	= 32
	}

	public	State	state;

	[SerializeField] float		speed;
	[SerializeField] TextMeshProUGUI	Level;
	[SerializeField] Elevator_Door_Handle elv_door;
	[SerializeField] Elevator_Door_Handle flr_door;

	[SerializeField] UIDocument level_ui;
	int	level_select;

	/// <summary>
	/// Pads single digits to two places: 5 becomes "05", -3 becomes "-03", and 12 stays "12".
	/// </summary>
	public void Set_Level (int level) {
		if (level < 10 && level >=0)
			Level.text = "0" + level.ToString ();
		else if (level < 0 && level > -10)
			Level.text = "-0" + (level * -1).ToString ();
        else Level.text = level.ToString();
    }

    [ContextMenu("Switch_Doors")]
	public void Switch_Door () {
		if (state.HasFlag (State.busy))
			return;

		state = state | State.busy;

		StartCoroutine(Switch_Door_Routine());
	}

	IEnumerator Switch_Door_Routine () {
		if (state.HasFlag (State.open)) {
			elv_door.Door_Close ();
			flr_door.Door_Close ();

			// The open flag flips as soon as the doors are told to move, not when they finish.
			state = state & ~State.open;
		}

		else {
			elv_door.Door_Open ();
			flr_door.Door_Open ();

			state = state | State.open;
		}

		// Polls once per frame until neither door's slide routine is running.
		while (elv_door.busy || flr_door.busy) {
			yield return new WaitForEndOfFrame ();
		}

		state = state & ~State.busy;
	}

	public void Move () {
	}

	public void Level_Select () {

		level_ui.enabled = true;
		// Unlocks the cursor so the UI can be used; Close_Level_UI locks it again.
		Cursor.lockState = CursorLockMode.None;

		Button confirmButton = level_ui.rootVisualElement.Q<Button> ("confirm");
		Button abortButton = level_ui.rootVisualElement.Q<Button> ("abort");
		SliderInt valueSlider = level_ui.rootVisualElement.Q<SliderInt> ("value");

		abortButton.RegisterCallback<ClickEvent> (evt => { level_ui.enabled = false; Close_Level_UI (); });

		valueSlider.RegisterValueChangedCallback (evt => level_select = evt.newValue);

		confirmButton.RegisterCallback<ClickEvent> (evt => { Set_Level (level_select); Close_Level_UI (); });
	}

	void Close_Level_UI () {
		Cursor.lockState = CursorLockMode.Locked;
		level_ui.enabled = false;
	}
}
