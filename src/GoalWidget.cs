/*
 * Shows a count in valueText, with "/total" appended when total is not negative. Each setter
 * redraws only when its value actually changes.
 */
using UnityEngine;

public class GoalWidget : MonoBehaviour {
	public BriteviaText valueText;
	public BriteviaText captionText;

	private int count;
	private int total;

	private void Start() {
		Refresh();
	}

	public int Count {
		set {
			if ( count != value ) {
				count = value;
				Refresh();
			}
		}
	}

	public int Total {
		set {
			if ( total != value ) {
				total = value;
				Refresh();
			}
		}
	}

	public string Caption {
		set {
			if ( captionText.Text != value ) {
				captionText.Text = value;
			}
		}
	}

	private void Refresh() {
		// With count 3, total 5 shows "3/5", total -1 shows "3", and the default total 0 shows
		// "3/0".
		valueText.Text = count.ToString() + (total >= 0 ? "/" + total.ToString() : string.Empty);
	}
}
