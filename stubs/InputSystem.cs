// Stand-in for Unity's Input System (UnityEngine.InputSystem): input action assets read from JSON,
// and a mouse that the host presses and releases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection2 : IEnumerable<InputAction> { }

    public interface IInputInteraction { }

    public class InputDevice { }

    /// <summary>The host's mouse: its left button drives the enabled actions bound to it with Press.</summary>
    public class Mouse : InputDevice
    {
        /// <summary>
        /// Always present, unlike Unity, where Mouse.current is null when no mouse is connected;
        /// Press and Release are not Unity members.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public void Press() => Send(true);
        public void Release() => Send(false);

        static void Send(bool pressed)
        {
            foreach (InputAction action in InputAction.all.Where(a => a.enabled).ToArray())
            {
                if (action.bindings.Any(b => b.path == "<Mouse>/leftButton" && b.interactions.Split(',').Contains("Press")))
                {
                    action.LeftButton(pressed);
                }
            }
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string interactions { get; set; }
        public string groups { get; set; }
        public string action { get; set; }

        /// <summary>Whether every field that this mask sets equals the binding's.</summary>
        internal bool Matches(InputBinding b) =>
            new[] { (name, b.name), (id, b.id), (path, b.path), (interactions, b.interactions), (groups, b.groups), (action, b.action) }
                .All(p => p.Item1 == null || p.Item1 == p.Item2);
    }

    public struct InputControlScheme
    {
        public string name { get; set; }
    }

    public class InputAction
    {
        internal static readonly List<InputAction> all = new List<InputAction>();
        internal readonly List<InputBinding> bindings = new List<InputBinding>();

        public InputAction(string name, string id)
        {
            this.name = name;
            this.id = id;
            all.Add(this);
        }

        public string name { get; }
        public string id { get; }
        public bool enabled { get; internal set; }
        public event Action<CallbackContext> started, performed, canceled;

        /// <summary>Started and performed on press, canceled on release.</summary>
        internal void LeftButton(bool pressed)
        {
            // Every callback's context carries only a PressInteraction, whatever interaction the
            // binding names.
            var context = new CallbackContext { interaction = new PressInteraction() };
            if (pressed)
            {
                started?.Invoke(context);
                performed?.Invoke(context);
            }
            else
            {
                canceled?.Invoke(context);
            }
        }

        public struct CallbackContext
        {
            public IInputInteraction interaction { get; internal set; }
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();
        internal string name, id;
        public bool enabled { get; private set; }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            InputActionAsset.Find(actions, a => a.name == actionNameOrId || a.id == actionNameOrId, throwIfNotFound, "action " + actionNameOrId);

        public void Enable() => SetEnabled(true);
        public void Disable() => SetEnabled(false);

        void SetEnabled(bool value)
        {
            enabled = value;
            actions.ForEach(a => a.enabled = value);
        }
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        /// <summary>
        /// Stored but never read: a mouse press fires every enabled matching action whatever mask
        /// or device list is set, unlike Unity, which filters bindings by them.
        /// </summary>
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes { get; private set; }
        public IEnumerable<InputBinding> bindings => this.SelectMany(a => a.bindings);

        /// <summary>Reads the maps, their actions and bindings, and the control schemes.</summary>
        public static InputActionAsset FromJson(string json)
        {
            JsonElement root = JsonDocument.Parse(json).RootElement;
            var asset = new InputActionAsset { name = root.GetProperty("name").GetString() };
            foreach (JsonElement m in root.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap { name = m.GetProperty("name").GetString(), id = m.GetProperty("id").GetString() };
                foreach (JsonElement a in m.GetProperty("actions").EnumerateArray())
                {
                    map.actions.Add(new InputAction(a.GetProperty("name").GetString(), a.GetProperty("id").GetString()));
                }
                foreach (JsonElement b in m.GetProperty("bindings").EnumerateArray())
                {
                    var binding = b.Deserialize<InputBinding>();
                    map.FindAction(binding.action, true).bindings.Add(binding);
                }
                asset.maps.Add(map);
            }
            asset.controlSchemes = new ReadOnlyArray<InputControlScheme>(root.GetProperty("controlSchemes").Deserialize<InputControlScheme[]>());
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            Find(maps, m => m.name == nameOrId || m.id == nameOrId, throwIfNotFound, "action map " + nameOrId);

        /// <summary>
        /// Matches a bare name or id only, unlike Unity, which also accepts a mapName/actionName
        /// path.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            Find(this, a => a.name == actionNameOrId || a.id == actionNameOrId, throwIfNotFound, "action " + actionNameOrId);

        /// <summary>The first item that matches; when there is none, null or, if asked, an error.</summary>
        internal static T Find<T>(IEnumerable<T> items, Func<T, bool> match, bool throwIfNotFound, string what) where T : class =>
            items.FirstOrDefault(match) ?? (throwIfNotFound ? throw new ArgumentException("no " + what) : null);

        /// <summary>The index, within its action's bindings, of the first binding that the mask matches, else -1.</summary>
        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (InputAction a in this)
            {
                int index = a.bindings.FindIndex(mask.Matches);
                if (index >= 0)
                {
                    action = a;
                    return index;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => this.Any(a => a == action);
        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());
        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Only Count is offered, unlike Unity's ReadOnlyArray, which also has an indexer and can be
    /// enumerated.
    /// </summary>
    public struct ReadOnlyArray<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) => this.array = array;
        public int Count => array.Length;
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    public class PressInteraction : IInputInteraction { }
}
