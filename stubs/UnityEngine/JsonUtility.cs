// Stand-in for the Unity engine (UnityEngine): JsonUtility (reading only): the public fields of a flat
// data class, read with System.Text.Json.
using System.Text.Json;

namespace UnityEngine {

    public static class JsonUtility {

        private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) {
            return JsonSerializer.Deserialize<T>(json, s_Options);
        }
    }
}
