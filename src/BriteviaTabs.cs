using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

#region Flags

/// <summary>
/// Display options for a group of tabs
/// </summary>
public partial class BriteviaTabs : BriteviaWidget
{
	[FlagsAttribute]
	public enum Flag
	{
		None = 0,			// No flags
		Single_Icon  = 1,   // Normally, each tab has its own icon. Use this setting to share a single icon among all tabs
		Show_Labels  = 2,   // if true, show labels. if false, only icons are shown
		/// <summary>
		/// Every bit is set, so CheckFlag returns true for any flag.
		/// </summary>
		All = -1,
	}
}

#endregion

/// <summary>
/// a container object for automatically populating and setting up a group of tabs
/// </summary>
public partial class BriteviaTabs
{
	/// <summary>
	/// Container for all data pertaining to a single tab
	/// </summary>
	public class Tab
	{
		#region MemberVariables
		private bool selected;
		private Texture2D selectedTexture;
		private Texture2D unselectedTexture;
		private Texture2D pressedTexture;
		private Color enabledColor;
		private Color disabledColor;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public Tab() { this.TabObject = null; }

		/// <summary>
		/// Constructor.  Populates a new tab within the specified parent
		/// </summary>
		public Tab(BriteviaTabs parent,
					string id,
					string label,
					Texture2D unselectedTexture,
					Texture2D selectedTexture,
					Texture2D pressedTexture) {
			this.Id = id;

			// Every created object takes the parent's layer.
			int layer = parent.gameObject.layer;
			Vector3 pPos = parent.transform.localPosition;

	        // Create the container object for the tab
			// ---------------------------------------
	        GameObject tabObj = new GameObject("tab_" + id);
			tabObj.layer = layer;
			tabObj.transform.parent = parent.transform;
			tabObj.transform.localPosition = Vector3.zero;

			// Create the tab itself
			// ---------------------
			GameObject tabButtonObj = new GameObject("tab_" + id + "_button");
			tabButtonObj.layer = layer;
			tabButtonObj.transform.parent = tabObj.transform;
			tabButtonObj.transform.localPosition = Vector3.zero;

			BriteviaButton tabButton = tabButtonObj.AddComponent<BriteviaButton>();
			tabButton.Size = parent.tabSize;
			tabButton.Handler = parent.gameObject;
			tabButton.onRelease = parent.onTabSelect;
			// The handler gets the button itself; OnTabSelect(BriteviaButton) maps it back to its tab
			// through the container name.
			tabButton.onReleaseArg = tabButton;
			tabButton.UpTexture = unselectedTexture;
			tabButton.DownTexture = pressedTexture;

			if (tabButtonObj.collider == null) {
				tabButtonObj.AddComponent<BoxCollider>();
			}

			// Create the tab label, if present
			// --------------------------------
			if (!string.IsNullOrEmpty(label)) {
				GameObject textObj = new GameObject("tab_" + id + "_text");
				textObj.layer = layer;
				textObj.transform.localPosition = new Vector3(pPos.x, pPos.y, pPos.z-10.0f);


				textObj.transform.parent = tabButtonObj.transform;
				textObj.transform.localPosition = new Vector3(0.0f, -5.0f, -10.0f);

				BriteviaText text = textObj.AddComponent<BriteviaText>();
				text.FontName = parent.fontName;
				text.Size = parent.tabSize;
				text.GlyphScale = parent.glyphScale;
				text.LeadingOffset  = parent.leadingOffset;
				text.KerningOffset  = parent.kerningOffset;
				text.Justification = BriteviaText.Alignment.Center;
				text.HorizontalAnchor = AnchorType.None;
				text.VerticalAnchor = AnchorType.Positive;
				text.Localize = false;
				text.Text = label;
				text.Refresh();

				this.Label = text;
			}

			// With an empty label no BriteviaText is created, Label stays null and Name reads as null.
			this.Name = label;
			this.TabObject = tabObj;
			this.Button = tabButton;
			// Button must already be set, since these setters write to it. Selected is still false
			// here, so only the unselected texture reaches the button.
			this.UnselectedTexture = unselectedTexture;
			this.SelectedTexture = selectedTexture;

			// Colours are copied once; later changes to the parent's colours do not reach existing
			// tabs.
			this.enabledColor = parent.enabledColor;
			this.disabledColor = parent.disabledColor;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Tab(GameObject tabObj) {
			this.TabObject = tabObj;
			this.Button = tabObj.GetComponentInChildren<BriteviaButton>();
			this.Label = tabObj.GetComponentInChildren<BriteviaText>();

			// Drops the four-character "tab_" prefix that the other constructor gives container
			// names; a shorter name throws. A BriteviaText must exist under tabObj, or the next line
			// throws.
			this.Name = tabObj.name.Substring(4);
			this.Label.Text = this.Name;
		}
		#endregion

		#region MemberProperties
		public bool Selected {
			get { return this.selected; }
			set {
				this.selected = value;
				if (this.selected) {
					this.Button.UpTexture = this.SelectedTexture;
				} else {
					this.Button.UpTexture = this.UnselectedTexture;
				}
				this.Button.Refresh();
			}
		}

		public bool Enabled {
			get { return this.Button.Enabled; }
			set {
				// The colour goes to the label as well, when one exists.
				Color color = value ? this.enabledColor : this.disabledColor;
				this.Button.Enabled = value;
				this.Button.Color = color;
				if (this.Label != null) {
					this.Label.Color = color;
				}
			}
		}

		public BriteviaButton Button { get; private set; }

		public BriteviaText Label { get; private set; }

		public GameObject TabObject { get; private set; }

		public string Name {
			get { return this.Label != null ? this.Label.Text : null; }
			private set {
				if (this.Label != null) {
					this.Label.Text = value;
				}
			}
		}

		public string Id { get; private set; }

		public Texture2D UnselectedTexture
		{
			get { return this.unselectedTexture; }
			set {
				this.unselectedTexture = value;
				if (!this.Selected) {
					this.Button.UpTexture = this.unselectedTexture;
					this.Button.Refresh();
				}
			}
		}

		public Texture2D SelectedTexture {
			get { return this.selectedTexture; }
			set {
				this.selectedTexture = value;
				if (this.Selected) {
					this.Button.UpTexture = this.selectedTexture;
					this.Button.Refresh();
				}
			}
		}

		public Texture2D PressedTexture {
			get { return this.pressedTexture; }
			set {
				this.pressedTexture = value;
				this.Button.DownTexture = this.pressedTexture;
				this.Button.Refresh();
			}
		}

		public bool IsValid {
			get { return this.TabObject != null; }
		}
		#endregion

		// ------------------------------------------------------

		#region MemberFunctions
		/// <summary>
		/// Set the enabled state without changing the button's color
		/// </summary>
		public void SetEnabledNoColor(bool enabled) {
			// Leaves button and label colours as they are, unlike Enabled.
			this.Button.Enabled = enabled;
		}
		#endregion
	}


	/// <summary>
	/// User-editable definition of tab data
	/// </summary>
	[System.Serializable]
	public class TabData
	{
		#region MemberVariables
		public string id;
		public LocalizedString label;
		public Texture2D selectedTexture;
		public Texture2D unselectedTexture;
		public Texture2D pressedTexture;
		#endregion

		// ---------------------------------------------

		#region Constructors
		public TabData() { }

		public TabData Copy() {
			TabData copy = new TabData();
			copy.id = this.id;
			copy.label = this.label;

			// Textures are shared references, not duplicated.
			copy.selectedTexture = this.selectedTexture;
			copy.unselectedTexture = this.unselectedTexture;
			copy.pressedTexture = this.pressedTexture;

			return copy;
		}
		#endregion
	}
}


/// <summary>
/// a container object for automatically populating and setting up a group of tabs
/// </summary>
public partial class BriteviaTabs : BriteviaWidget
{
	#region MemberVariables
	public Texture2D selectedTexture;
	public Texture2D unselectedTexture;
	public Texture2D pressedTexture;
	public Vector2 tabSize;
	public float tabSpacing;

	public GameObject[] tabOrder = new GameObject[0];
	public TabData[] tabData = new TabData[0];
	
	public string onTabSelect;
	public string fontName;
	public float glyphScale = 1.0f;
	public string initialTab;
	public Flag flags;

	public int kerningOffset;
	public int leadingOffset;

	private bool initialized = false;

	public Color enabledColor = Color.white;
	public Color disabledColor = Color.gray;
	private List<Tab> tabs = new List<Tab>();
	#endregion

	// ---------------------------------------------

	#region MemberFunctions
	public bool CheckFlag(Flag flag) {
		// True only when every bit of flag is set; CheckFlag(None) is always true.
		return (this.flags & flag) == flag;
	}
	#endregion
}


/// <summary>
/// Widget user-interface functions
/// </summary>
public partial class BriteviaTabs : BriteviaWidget
{
	#region MemberProperties
	public BriteviaTabs.Tab SelectedTab { get; set;	}

	/// <summary>
	/// Reference-only list of all tabs
	/// To modify the list of tabs, use the TabData field.
	/// </summary>
	public List<BriteviaTabs.Tab> Tabs {
		get {
			if (!this.initialized) {
				this.InitializeTabs();
			}
			return this.tabs;
		}
		private set {
			this.tabs = value;
		}
	}

	public string[] TabLabels {
		get {
			string[] labelArr = new string[this.tabData.Length];
			for (var i = 0; i < labelArr.Length; ++i) {
				labelArr[i] = (string)this.tabData[i].label;
			}
			return labelArr;
		}
	}
	#endregion

	// ---------------------------------------------

	#region MemberFunctions
	protected override void OnCreate() {
		// Tabs are built only in play mode, so edit mode creates no child objects.
		if (Application.isPlaying) {
			this.InitializeTabs();
		}
	}


	/// <summary>
	/// Set the selected tab.  Button MUST be from a child of this object.  Calls tab change handler
	/// </summary>
	public void OnTabSelect(BriteviaButton button) {
		this.OnTabSelect(button, true);
	}

	/// <summary>
	/// Set the selected tab.  Button MUST be from a child of this object
	/// </summary>
	public void OnTabSelect(BriteviaButton button, bool callHandler) {
		// Reads the field, not Tabs, so this never starts initialization; before it runs, the loop
		// finds nothing.
		foreach (Tab tab in this.tabs) {
			// A tab is matched by its container's name ("tab_" + id), so the button must sit
			// directly under a tab container. Tabs sharing an id share that name and are all
			// selected, with the handler called for each.
			if (tab.TabObject.name == button.transform.parent.gameObject.name) {
				this.SetTabSelected(tab);
				if (callHandler) { this.CallHandler(this.onTabSelect, tab); }
			} else {
				this.SetTabUnselected(tab);
			}
		}
	}

	/// <summary>
	/// Set the selected tab.  Calls tab change handler
	/// </summary>
	public void OnTabSelect(int index) {
		this.OnTabSelect(index, true);
	}

	/// <summary>
	/// Set the selected tab by index
	/// </summary>
	public void OnTabSelect(int index, bool callHandler) {
		// An index out of range is ignored without any change.
		if (index >= 0 && index < this.tabs.Count) {
			this.OnTabSelect(this.tabs[index].Button, callHandler);
		}
	}

	/// <summary>
	/// Set the selected tab.  Calls tab change handler
	/// </summary>
	public void OnTabSelect(Tab tab) {
		this.OnTabSelect(tab, true);
	}

	/// <summary>
	/// Set the selected tab.  Button MUST be from a child of this object
	/// </summary>
	public void OnTabSelect(Tab tab, bool callHandler) {
		this.OnTabSelect(tab.Button, callHandler);
	}
	#endregion


	// --------------------------------------------------------

	#region MemberFunctions -- SetTabEnabled

	public void SetTabEnabled(string id, bool enabled) {
		// Only the first tab with a matching id is changed.
		int i = this.tabs.FindIndex((tab) => { return tab.Id == id; });
		if (i < 0) { return; }
		this.SetTabEnabled(i, enabled);
	}

	public void SetTabEnabled(int index, bool enabled) {
		if (index < 0 || index >= this.tabs.Count) { return; }
		this.SetTabEnabled(this.tabs[index], enabled);
	}

	public void SetTabEnabled(Tab tab, bool enabled) {
		if (tab == null || tab.Button == null) { return; }
		tab.Enabled = enabled;
	}

	public void SetEnabledNoColor(bool enabled) {
		this.tabs.ForEach((tab) => {
			tab.SetEnabledNoColor(enabled);
		});
	}
	#endregion

	// --------------------------------------------------------

	#region MemberFunctions
	private void InitializeTabs() {
		if (this.initialized) { return; }

		for (var i = 0; i < this.tabData.Length; ++i) {
			TabData tabData = this.tabData[i];

			// Pull the data out
			string id = tabData.id;
			string label = (string)tabData.label;

			// Set the label to be an empty string instead of null (causes problems otherwise)
			string validLabel = string.Empty;
			// Without Show_Labels the label stays empty, so the tab is built with no text object.
			if (this.CheckFlag(Flag.Show_Labels)) { validLabel = label; }				

			// Figure out which textures to use
			Texture2D tabUnselected = this.unselectedTexture;
			Texture2D tabSelected = this.selectedTexture;
			Texture2D tabPressed = this.pressedTexture;
			// Without Single_Icon each tab uses its own textures; with it, all tabs share the
			// parent's.
			if (!this.CheckFlag(Flag.Single_Icon)) {
				tabUnselected = tabData.unselectedTexture;
				tabSelected = tabData.selectedTexture;
				tabPressed = tabData.pressedTexture;
			}

			// Create the new tab
			tabs.Add(new Tab(this, id, validLabel, tabUnselected, tabSelected, tabPressed));
		}

		// Returns before initialized is set, so each later read of Tabs runs initialization again.
		if (this.tabs.Count == 0) {
			L.LogWarning("No tabs present!");
			return;
		}

		// Do a custom layout of the tabs according to tabSpacing
		Vector3 pos = this.tabs[0].TabObject.transform.localPosition;
		for (var i = 0; i < this.tabs.Count; ++i) {
			Tab tab = this.tabs[i];
			if (i > 0) {
				float xOffset = this.tabs[i-1].Button.Size.x + this.tabSpacing;
				pos = new Vector3(pos.x + xOffset, pos.y, pos.z);
			}
			tab.TabObject.transform.localPosition = pos;
		}

		// Select the initial tab, if one is set
		if (!string.IsNullOrEmpty(this.initialTab)) {
			// The initial tab is found by label text from tabData, not by id, even when labels are
			// hidden. The first match wins. The index lines up with tabs because one tab is built
			// per tabData entry.
			int i = Array.FindIndex(this.TabLabels, (rhs) => { return rhs == this.initialTab; });	
			// Selecting here also calls the onTabSelect handler during initialization.
			if (i >= 0) { this.OnTabSelect(i); }
		}

		this.initialized = true;
	}


	private void SetTabSelected(Tab tab) {
		// SelectedTab is only replaced here and never cleared when a tab is unselected.
		this.SelectedTab = tab;
		tab.Selected = true;
	}

	private void SetTabUnselected(Tab tab) {
		tab.Selected = false;
	}
	#endregion
}
