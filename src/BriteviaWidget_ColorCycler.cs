using UnityEngine;

/// <summary>
/// While Enabled, blends the colour of the widgets at and under its object through Colors, one
/// step of Time seconds from each colour to the next and back round to the first, eased by
/// EaseType. IgnoreText leaves BriteviaText widgets alone. Turning it off puts back the colours
/// the widgets had when it started.
/// </summary>
public class BriteviaWidget_ColorCycler : MonoBehaviour
{
	[SerializeField]
	private Color[] colors = new Color[0];

	[SerializeField]
	private float time = 1.0f;

	[SerializeField]
	private BriteviaInterpolate.EaseType easeType = BriteviaInterpolate.EaseType.EaseInOutSine;

	[SerializeField]
	private bool ignoreText = false;

	[SerializeField]
	private bool cycling = true;

	private float elapsed = 0.0f;
	private BriteviaWidget[] widgets = null;
	private Color[] originalColors = null;

	public Color[] Colors
	{
		get { return colors; }
		set { colors = value; }
	}

	/// <summary>
	/// Seconds from one colour to the next.
	/// </summary>
	public float Time
	{
		get { return time; }
		set { time = value; }
	}

	public BriteviaInterpolate.EaseType EaseType
	{
		get { return easeType; }
		set { easeType = value; }
	}

	public bool IgnoreText
	{
		get { return ignoreText; }
		set { ignoreText = value; }
	}

	public bool Enabled
	{
		get { return cycling; }
		set
		{
			if (cycling && !value)
			{
				Restore();
			}
			cycling = value;
		}
	}

	private void Update()
	{
		if (!cycling || colors == null || colors.Length == 0)
		{
			return;
		}

		if (widgets == null)
		{
			Capture();
		}

		elapsed += BriteviaCore.DeltaTime;
		float step = time > 0.0f ? time : 1.0f;
		int index = (int)(elapsed / step) % colors.Length;
		Color a = colors[index];
		Color b = colors[(index + 1) % colors.Length];
		float t = BriteviaInterpolate.Ease(easeType)(0.0f, 1.0f, elapsed % step, step);
		Color color = Color.Lerp(a, b, t);

		foreach (BriteviaWidget widget in widgets)
		{
			if (widget != null)
			{
				widget.Color = color;
			}
		}
	}

	/// <summary>
	/// Takes the widgets to colour, and their colours to put back.
	/// </summary>
	private void Capture()
	{
		BriteviaWidget[] found = GetComponentsInChildren<BriteviaWidget>(true);
		int count = 0;
		foreach (BriteviaWidget widget in found)
		{
			if (!(ignoreText && widget is BriteviaText))
			{
				++count;
			}
		}

		widgets = new BriteviaWidget[count];
		originalColors = new Color[count];
		count = 0;
		foreach (BriteviaWidget widget in found)
		{
			if (!(ignoreText && widget is BriteviaText))
			{
				widgets[count] = widget;
				originalColors[count] = widget.Color;
				++count;
			}
		}
		elapsed = 0.0f;
	}

	private void Restore()
	{
		if (widgets == null)
		{
			return;
		}
		for (int i = 0; i < widgets.Length; ++i)
		{
			if (widgets[i] != null)
			{
				widgets[i].Color = originalColors[i];
			}
		}
		widgets = null;
		originalColors = null;
	}
}
