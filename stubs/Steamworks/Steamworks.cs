// Stand-in for Facepunch.Steamworks: a lobby and its key-value data, and the result codes src/ reads.
using System.Collections.Generic;

namespace Steamworks
{
    public enum Result { None, OK, Fail }

    public enum RoomEnter { Success = 1, DoesntExist = 2 }
}

namespace Steamworks.Data
{
    public struct Lobby(ulong id)
    {
        private readonly Dictionary<string, string> _data = new();

        public ulong Id { get; } = id;

        public IEnumerable<KeyValuePair<string, string>> Data => _data;

        public void SetData(string key, string value) => _data[key] = value;

        /// <summary>
        /// "" for a key the lobby doesn't have.
        /// </summary>
        public string GetData(string key) => _data.GetValueOrDefault(key, "");
    }
}
