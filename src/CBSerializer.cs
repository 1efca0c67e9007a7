using System.Text.Json;

/// <summary>
/// Text form of the save profile: JSON of the public fields (arrays, structs and DateTime included).
/// </summary>
public static class CBSerializer {

    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public static string SerializeObject<T>(T value) {
        return JsonSerializer.Serialize(value, options);
    }

    public static T DeserializeObject<T>(string text) {
        return JsonSerializer.Deserialize<T>(text, options);
    }
}
