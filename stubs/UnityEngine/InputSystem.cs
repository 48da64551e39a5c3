// Stand-in for Unity's Input System package, not the package: players, their actions and button
// presses raised by hand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public int playerIndex { get; private set; } = -1;

        private void Awake()
        {
            // The first index that no live player holds.
            List<int> taken = Scene.Live<PlayerInput>().Select(p => p.playerIndex).ToList();
            while (taken.Contains(++playerIndex)) { }
        }
    }

    public class InputActionAsset
    {
        private readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        public InputAction this[string actionNameOrId] =>
            actions.TryGetValue(actionNameOrId, out InputAction action) ? action
                : throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}'");

        // Reads the action names of every map of an .inputactions file.
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            foreach (JsonElement map in JsonDocument.Parse(json).RootElement.GetProperty("maps").EnumerateArray())
                foreach (JsonElement action in map.GetProperty("actions").EnumerateArray())
                    asset.actions[action.GetProperty("name").GetString()] = new InputAction();
            return asset;
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Stand-in only: the button goes down, as when a user presses it.
        /// </summary>
        public void Press() => performed?.Invoke(new CallbackContext());

        /// <summary>
        /// Stand-in only: the button comes up.
        /// </summary>
        public void Release() => canceled?.Invoke(new CallbackContext());
    }
}
