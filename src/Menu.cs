using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Menu is a simple state machine designed to handle common
/// game menu problems. Each menu is composed of named states.
/// Each state has an Init action that runs each time
/// the state becomes active, and an Update
/// action that run every frame.
///
/// Each state also has a Next state. If the Update
/// action is null, the state machine will automatically
/// go to the Next state. State transitions is accomplished
/// by either calling the SetState function or if the state's
/// Update action is null, setting the given state's Next
/// property to the state you want to transition to, at which
/// point the state machine will automatically transition to
/// the next state, run its Init method one time, then begin
/// running its Update method once per frame until the
/// Update method transitions to another state.
/// </summary>
public class Menu
{
    // The name of the current state
    public string CurrentState
    {
        get
        {
            if (currentState == null)
            {
                return String.Empty;
            }

            return currentState.Name;
        }
    }

    public Menu()
    {
    }

    /// <summary>
    /// Creates a state machine with a named initial
    /// state. The state will not run if no update
    /// is provided.
    /// </summary>
    public Menu(string initialName)
    {
        this.initialName = initialName;
        // This placeholder state has no Update and no Next, so it never leaves on its own.
        AddState(new State(this.initialName, String.Empty));
    }

    public Menu(State initialState)
    {
        initialName = initialState.Name;
        AddState(initialState);
    }

    /// <summary>
    /// Add a named state.
    /// </summary>
    /// <param name="state">The state.</param>
    public void AddState(State state)
    {
        // A duplicate name replaces the earlier state.
        if (states.ContainsKey(state.Name))
        {
            states[state.Name] = state;
        }
        else
        {
            states.Add(state.Name, state);
        }
    }

    /// <summary>
    /// Must be called once per frame, probably
    /// in a MonoBehavior Update function.
    /// </summary>
    public void Update()
    {
        // The initial state is entered lazily on the first Update, and only if SetState was not
        // called before it.
        if (firstUpdate && currentState == null)
        {
            SetState(initialName);
            firstUpdate = false;
        }

        if (currentState != null)
        {
            if (currentState.Update != null)
            {
                currentState.Update();
            }
            else
            {
                // A state with no Update and no Next holds until SetState is called.
                if (!String.IsNullOrEmpty(currentState.Next))
                {
                    GotoNextState();
                }
            }
        }
    }

    public State GetState(string stateName)
    {
        State retState = null;
        if (states.TryGetValue(stateName, out retState))
        {
            return retState;
        }

        return null;
    }

    /// <summary>
    /// Move to a new state.
    /// </summary>
    /// <param name="stateName">Name of state.</param>
    public void SetState(string stateName)
    {
        if (String.IsNullOrEmpty(stateName))
        {
            currentState = null;
            return;
        }

        if (states.ContainsKey(stateName))
        {
            currentState = states[stateName];
            // Init runs synchronously on every SetState, including re-entering the current state,
            // so an Init may itself change state.
            if (currentState != null && currentState.Init != null)
            {
                currentState.Init();
            }
        }
        else
        {
            Debug.LogError("Menu State (" + stateName + ") not found");
        }
    }

    public void GotoNextState()
    {
        if (currentState != null)
        {
            if (String.IsNullOrEmpty(currentState.Next))
            {
                // This only logs, and the current state stays active.
                Debug.LogError("No next state from state (" + currentState.Name + ")");
            }
            else
            {
                SetState(currentState.Next);
            }
        }
    }

    // This class is used to encapsulate
    // state data.
    public class State
    {
        public State(string name) : this(name, String.Empty, null, null)
        {
        }

        public State(string name, string nextName) : this(name, nextName, null, null, null)
        {
        }

        public State(string name, string nextName, Action initAction) : this(name, nextName, initAction, null, null)
        {
        }

        public State(string name, Action initAction, Action updateAction) : this(name, String.Empty, initAction, updateAction, null)
        {
        }

        public State(string name, string nextName, Action initAction, Action updateAction) : this(name, nextName, initAction, updateAction, null)
        {
        }

        public State(string name, string nextName, Action initAction, Action updateAction, Func<bool> donePredicate)
        {
            Name = name;
            Next = nextName;
            Init = initAction;
            Update = updateAction;
            IsDone = donePredicate;
        }

        public string Name
        {
            get;
            private set;
        }

        public Action Init
        {
            get;
            private set;
        }

        public Action Update
        {
            get;
            private set;
        }

        public Func<bool> IsDone
        {
            get;
            private set;
        }

        public string Next
        {
            get;
            private set;
        }
    }

    private State currentState;
    /// <summary>
    /// This default applies with the parameterless constructor, so such menus must add a state
    /// named Init.
    /// </summary>
    private string initialName = "Init";
    private bool firstUpdate = true;
    private Dictionary<string, State> states = new Dictionary<string, State>();
}
