/*
 * Wraps an Input System action asset built from embedded JSON. The asset holds one action map,
 * PlayingSlider, whose single Drag button action is bound to the left mouse button with a Press
 * interaction. The wrapper forwards the collection members to the asset and exposes the map
 * through the PlayingSliderActions view, whose callback registrations are tracked in a list on the
 * wrapper. Callers Enable it before actions can fire and Disable or Dispose it when done.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public class @UserInput: IInputActionCollection2, IDisposable
{
    public InputActionAsset asset { get; }
    public @UserInput()
    {
        // The names in the JSON must match the lookups below, which throw when a map or action is
        // missing.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""UserInput"",
    ""maps"": [
        {
            ""name"": ""PlayingSlider"",
            ""id"": ""317ed761-4756-4ef6-8da0-b566e103c268"",
            ""actions"": [
                {
                    ""name"": ""Drag"",
                    ""type"": ""Button"",
                    ""id"": ""5a8713e9-96bc-4068-9aa3-8dfcb1f1efe2"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""302c55f9-13f6-4895-a88f-548ff6667f00"",
                    ""path"": ""<Mouse>/leftButton"",
                    ""interactions"": ""Press"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""Drag"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // PlayingSlider
        m_PlayingSlider = asset.FindActionMap("PlayingSlider", throwIfNotFound: true);
        m_PlayingSlider_Drag = m_PlayingSlider.FindAction("Drag", throwIfNotFound: true);
    }

    public void Dispose()
    {
        // Destroys the asset object, so the wrapper must not be used afterwards.
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Setting a binding mask or a device list limits which bindings and devices every action in
    /// the asset responds to.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public bool Contains(InputAction action)
    {
        return asset.Contains(action);
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }
    public IEnumerable<InputBinding> bindings => asset.bindings;

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }
    public int FindBinding(InputBinding bindingMask, out InputAction action)
    {
        return asset.FindBinding(bindingMask, out action);
    }

    // PlayingSlider
    private readonly InputActionMap m_PlayingSlider;
    private readonly InputAction m_PlayingSlider_Drag;
    /// <summary>
    /// A small struct holding only the wrapper reference. Each PlayingSlider access builds a new
    /// copy that shares the wrapper's state.
    /// </summary>
    public struct PlayingSliderActions
    {
        private UserInput m_Wrapper;
        public PlayingSliderActions(UserInput wrapper) { m_Wrapper = wrapper; }
        public InputAction @Drag => m_Wrapper.m_PlayingSlider_Drag;
        public InputActionMap Get() { return m_Wrapper.m_PlayingSlider; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a PlayingSliderActions be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(PlayingSliderActions set) { return set.Get(); }
        public void AddCallbacks(IPlayingSliderActions instance)
        {
            // Null and already-registered instances are ignored, so one instance never receives
            // OnDrag twice for the same phase.
            if (instance == null || m_Wrapper.m_PlayingSliderActionsCallbackInterfaces.Contains(instance)) return;
            m_Wrapper.m_PlayingSliderActionsCallbackInterfaces.Add(instance);
            @Drag.started += instance.OnDrag;
            @Drag.performed += instance.OnDrag;
            @Drag.canceled += instance.OnDrag;
        }

        private void UnregisterCallbacks(IPlayingSliderActions instance)
        {
            @Drag.started -= instance.OnDrag;
            @Drag.performed -= instance.OnDrag;
            @Drag.canceled -= instance.OnDrag;
        }

        public void RemoveCallbacks(IPlayingSliderActions instance)
        {
            // Unsubscribes only instances present in the list, so removing an unknown instance
            // does nothing.
            if (m_Wrapper.m_PlayingSliderActionsCallbackInterfaces.Remove(instance))
                UnregisterCallbacks(instance);
        }

        /// <summary>
        /// Unregisters and forgets every tracked instance before adding the new one, so passing
        /// null just clears them all.
        /// </summary>
        public void SetCallbacks(IPlayingSliderActions instance)
        {
            foreach (var item in m_Wrapper.m_PlayingSliderActionsCallbackInterfaces)
                UnregisterCallbacks(item);
            m_Wrapper.m_PlayingSliderActionsCallbackInterfaces.Clear();
            AddCallbacks(instance);
        }
    }
    public PlayingSliderActions @PlayingSlider => new PlayingSliderActions(this);
    /// <summary>
    /// Lives on the wrapper so that all PlayingSliderActions copies see the same registrations.
    /// </summary>
    private List<IPlayingSliderActions> m_PlayingSliderActionsCallbackInterfaces = new List<IPlayingSliderActions>();
    public interface IPlayingSliderActions
    {
        /// <summary>
        /// Receives the started, performed and canceled phases of Drag through the same method, and
        /// context.phase tells them apart.
        /// </summary>
        void OnDrag(InputAction.CallbackContext context);
    }
}
