/*
 * Slides up to two door panels and their first child objects along local x by a fixed distance
 * over several frames. One leaf moves toward −x and the other toward +x. Start records the resting
 * positions. The open and close entry points go through Door_Slide, which sets busy and starts
 * Slide_Routine. The routine clears busy only when the travel ends, so any call that arrives
 * meanwhile is ignored.
 */
using UnityEngine;
using System.Collections;

public class Elevator_Door_Handle : MonoBehaviour {
	/// <summary>
	/// True from the start of a slide until its routine finishes; other scripts poll it to wait for
	/// the doors.
	/// </summary>
	public	bool	busy;

	public float	door_way;
	/// <summary>
	/// Distance covered so far in the current slide; it is reset to zero at each start, and
	/// door_way is the total travel.
	/// </summary>
	public float	door_value;
	public	float	door_speed; // per second

	[SerializeField] GameObject Door_Main;
	[SerializeField] GameObject Door_Sub; 

	[SerializeField] GameObject Door_Main_2;
	[SerializeField] GameObject Door_Sub_2;

	/// <summary>
	/// Resting local positions captured in Start. The final frame of a slide snaps back to these
	/// when closing, or to these offset by door_way when opening.
	/// </summary>
	Vector3 Pos_Main_Ori;
	Vector3 Pos_Main_Ori_2;
	Vector3 Pos_Sub_Ori;
	Vector3 Pos_Sub_Ori_2;

	void Start () {
		Pos_Main_Ori = Door_Main.transform.localPosition;

		if (Door_Main.transform.childCount > 0) {
			Door_Sub = Door_Main.transform.GetChild(0).gameObject;
			Pos_Sub_Ori = Door_Sub.transform.localPosition;
		}

		if (Door_Main_2 != null) {
			Pos_Main_Ori_2 = Door_Main_2.transform.localPosition;

			if (Door_Main_2.transform.childCount > 0) {
				Door_Sub_2 = Door_Main_2.transform.GetChild(0).gameObject;
				Pos_Sub_Ori_2 = Door_Sub_2.transform.localPosition;
			}
		}
	}

	/// <summary>
	/// Remembers the last requested direction so Switch_Door can toggle between opening and
	/// closing.
	/// </summary>
	bool open = false;

	[ContextMenu("Switch Door")]
	void	Switch_Door ()
	{
		if (busy) return;

		if (open)
			 Door_Close();
		else Door_Open ();
	}

	[ContextMenu("Open Door")]
	public	void	Door_Open () {
		if (busy) return;
		// The assignment updates the field and passes true in one step.
		Door_Slide(open = true);
	}

	[ContextMenu("Close Door")]
	public	void	Door_Close() {
		if (busy) return;
		Door_Slide (open = false);
	}

	void	Door_Slide (bool open) {
		if (busy) return;

		// Each slide always covers the full door_way from zero, whatever the doors' current
		// position.
		door_value = 0f;
		busy = true;

		StartCoroutine (Slide_Routine(open));
	}

	IEnumerator Slide_Routine (bool open) {
		// If door_way is zero or less, the loop never runs and busy is cleared before
		// StartCoroutine returns.
		while (door_value < door_way) {
			float delta = (door_speed * Time.deltaTime);

			door_value +=  delta;

			// On the overshoot frame the positions are set outright instead of adding delta, which
			// keeps the end point exact. For example, door_way 2, value 1.99 and delta 0.02 give
			// 2.01, so the snap branch runs.
			if (door_value > door_way) {

				if (open) {
					Door_Main.transform.localPosition = Pos_Main_Ori - (Vector3.right * door_way);
					if (Door_Sub != null)
						Door_Sub.transform.localPosition = Pos_Sub_Ori - (Vector3.right * door_way);

					if (Door_Main_2 != null) {
						Door_Main_2.transform.localPosition = Pos_Main_Ori_2 + (Vector3.right * door_way);
						if (Door_Sub_2 != null)
							Door_Sub_2.transform.localPosition = Pos_Sub_Ori_2 + (Vector3.right * door_way);
					}
				}

				else {
					Door_Main.transform.localPosition = Pos_Main_Ori;
					if (Door_Sub != null) Door_Sub.transform.localPosition = Pos_Sub_Ori;
					if (Door_Main_2 != null) {
						Door_Main_2.transform.localPosition = Pos_Main_Ori_2;
						if (Door_Sub_2 != null) Door_Sub_2.transform.localPosition = Pos_Sub_Ori_2;
					}
				}
			}

			else {
				if (open) {
					Door_Main.transform.localPosition -= new Vector3 (delta, 0, 0);
					if (Door_Sub != null) Door_Sub.transform.localPosition -= new Vector3(delta, 0, 0);

					if (Door_Main_2 != null) {
						Door_Main_2.transform.localPosition += new Vector3 (delta, 0, 0);
						if (Door_Sub_2 != null) Door_Sub_2.transform.localPosition += new Vector3 (delta, 0, 0);
					}
				}
				else {
					Door_Main.transform.localPosition += new Vector3 (delta, 0, 0);
					if (Door_Sub != null) Door_Sub.transform.localPosition += new Vector3 (delta, 0, 0);
					if (Door_Main_2 != null) {
						Door_Main_2.transform.localPosition -= new Vector3 (delta, 0, 0);
						if (Door_Sub_2 != null) Door_Sub_2.transform.localPosition -= new Vector3 (delta, 0, 0);
					}
				}
			}

			yield return new WaitForEndOfFrame ();
		}

		busy = false;
	}
}
