/*
 * Shows a modal message from a prefab with either one OK button or a two-button group and reports
 * the choice through onClose. Show instantiates the prefab and calls Init, which sets the texts,
 * layout and button labels; Start then hides the unused group. OK, Cancel or the Escape key call
 * onClose with true or false and destroy the prompt.
 */
using System;
using UnityEngine;

public class Prompt : MonoBehaviour
{
	public enum Layout
	{
		Ok,
		OkCancel,
		YesNo,
		GoToStore
	}

	public BriteviaWidget unaryGroup;

	public BriteviaWidget binaryGroup;

	public BriteviaText unaryOkText;

	public BriteviaText binaryOkText;

	public BriteviaText binaryCancelText;

	public BriteviaText promptText;

	public BriteviaText promptTitle;

	public Action<bool> onClose;

	private Layout layout;

	/// <summary>
	/// Sets both Enabled and Visible on the widget and every descendant, so the group is disabled
	/// as well as hidden.
	/// </summary>
	private static void ForceVisibleRecursively(BriteviaWidget widget, bool value)
	{
		BriteviaWidget[] componentsInChildren = widget.gameObject.GetComponentsInChildren<BriteviaWidget>();
		foreach (BriteviaWidget briteviaWidget in componentsInChildren)
		{
			if (briteviaWidget != null)
			{
				briteviaWidget.Enabled = value;
				briteviaWidget.Visible = value;
			}
		}
	}

	private void Start()
	{
		// Relies on Init having run first; Show calls it right after Instantiate, before Unity
		// calls Start, so layout is already set.
		if (layout == Layout.Ok)
		{
			ForceVisibleRecursively(binaryGroup, false);
		}
		else
		{
			ForceVisibleRecursively(unaryGroup, false);
		}
	}

	public static Prompt Show(GameObject promptPrefab, string title, string text, Layout layout, Action<bool> onClose)
	{
		if (promptPrefab == null)
		{
			Debug.LogError("Invalid promptPrefab");
			// A null prefab logs an error and returns null without calling onClose.
			return null;
		}
		GameObject obj = UnityEngine.Object.Instantiate(promptPrefab) as GameObject;
		Prompt component = obj.GetComponent<Prompt>();
		component.Init(title, text, layout);
		component.onClose = onClose;
		return component;
	}

	public static Prompt Show(GameObject promptPrefab, string text, Layout layout, Action<bool> onClose)
	{
		if (promptPrefab == null)
		{
			Debug.LogError("Invalid promptPrefab");
			return null;
		}
		GameObject obj = UnityEngine.Object.Instantiate(promptPrefab) as GameObject;
		Prompt component = obj.GetComponent<Prompt>();
		component.Init(text, layout);
		component.onClose = onClose;
		return component;
	}

	public void Init(string text, Layout layout)
	{
		// Without a title the title text becomes an empty string.
		Init(string.Empty, text, layout);
	}

	public void Init(string title, string text, Layout layout)
	{
		// Turns literal backslash-n sequences in the source strings into real line breaks.
		promptTitle.Text = title.Replace("\\n", "\n");
		promptText.Text = text.Replace("\\n", "\n");
		this.layout = layout;
		if (layout == Layout.Ok)
		{
			unaryGroup.Visible = true;
			binaryGroup.Visible = false;
			unaryOkText.Text = BriteviaCore.FindString("String_OK");
			return;
		}
		unaryGroup.Visible = false;
		binaryGroup.Visible = true;
		// Ok returned above, so only the three two-button layouts reach here; in GoToStore the
		// second button carries the store label yet still reports false through OnCancel.
		switch (layout)
		{
		case Layout.OkCancel:
			binaryOkText.Text = BriteviaCore.FindString("String_OK");
			binaryCancelText.Text = BriteviaCore.FindString("String_Cancel");
			break;
		case Layout.YesNo:
			binaryOkText.Text = BriteviaCore.FindString("String_Yes");
			binaryCancelText.Text = BriteviaCore.FindString("String_No");
			break;
		case Layout.GoToStore:
			binaryOkText.Text = BriteviaCore.FindString("String_OK");
			binaryCancelText.Text = BriteviaCore.FindString("Prompt_go_to_store");
			break;
		}
	}

	public void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			OnCancel();
		}
	}

	public void OnOK()
	{
		if (onClose != null)
		{
			onClose(true);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void OnCancel()
	{
		if (onClose != null)
		{
			onClose(false);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
