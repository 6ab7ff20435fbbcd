using UnityEngine;

/// <summary>
/// A button that stays down or up: each release over it flips Down, then onRelease is sent, so the
/// handler reads the new state.
/// </summary>
public class BriteviaToggleButton : BriteviaButton
{
	[SerializeField]
	private bool down = false;

	public bool Down
	{
		get { return down; }
		set
		{
			down = value;
			Refresh();
		}
	}

	protected override bool ShowsDown
	{
		get { return down || base.ShowsDown; }
	}

	protected override void OnClicked()
	{
		Down = !Down;
	}
}
