// Stand-in for LethalNetworkAPI in one process: one value per identifier, the lobby's copy.
using System;
using System.Collections.Generic;
using Unity.Netcode;

namespace LethalNetworkAPI
{
    public sealed class LNetworkVariable<T>
    {
        private static readonly Dictionary<string, LNetworkVariable<T>> Lobby = new();

        private Action<T, T> _onValueChanged;
        private T _value;

        public event Action OnInitialized;

        /// <summary>
        /// The identifier's variable; a second Connect gets the same one.
        /// </summary>
        public static LNetworkVariable<T> Connect(string identifier, Action<T, T> onValueChanged = null)
        {
            if (!Lobby.TryGetValue(identifier, out var variable))
            {
                Lobby[identifier] = variable = new LNetworkVariable<T>();
            }

            variable._onValueChanged += onValueChanged;
            return variable;
        }

        /// <summary>
        /// A new value reaches every onValueChanged.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                var old = _value;
                _value = value;
                if (!EqualityComparer<T>.Default.Equals(old, value))
                {
                    _onValueChanged?.Invoke(old, value);
                }
            }
        }

        /// <summary>
        /// The example's part: this machine joins a lobby that holds <paramref name="lobbyValue"/>, and
        /// a value set before it joined raises OnInitialized.
        /// </summary>
        public void Join(T lobbyValue)
        {
            _value = lobbyValue;
            if (lobbyValue != null)
            {
                OnInitialized?.Invoke();
            }
        }
    }
}

namespace LethalNetworkAPI.Utils
{
    public static class LNetworkUtils
    {
        public static bool IsHostOrServer => NetworkManager.Singleton.IsServer;
    }
}
