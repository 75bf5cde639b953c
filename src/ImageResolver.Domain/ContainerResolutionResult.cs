/*
 * Holds the image paths and a layer map keyed by layer id, plus a read-only Newtonsoft converter
 * for them. The constructor turns null inputs into empty collections. The converter accepts either
 * an object or a bare JSON array and reads property names case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImageResolver.Domain;

public sealed class ContainerResolutionResult
{
    public List<ResolvedDockerImage> ImagePaths { get; set; }
    public IDictionary<string,ContainerLayer> Layers { get; set; }

    [JsonConstructor]
    public ContainerResolutionResult(IEnumerable<ResolvedDockerImage> images = null, IDictionary<string, ContainerLayer> layers = null)
    {
        // ToList copies the incoming sequence into a new list, so the result does not depend on
        // the caller's enumerable.
        ImagePaths = images?.ToList() ?? new List<ResolvedDockerImage>();
        Layers = layers ?? new Dictionary<string, ContainerLayer>();
    }
}

public sealed class ContainerResolutionResultConverter : JsonConverter
{
    public override bool CanConvert(System.Type objectType) => objectType == typeof(ContainerResolutionResult);

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);

        // Both parameters default to null, so the result starts with empty collections and any key
        // missing from the JSON keeps that empty default.
        var result = new ContainerResolutionResult();

        // A bare JSON array produces an empty result, and its contents are ignored.
        if (token.Type == JTokenType.Array)
            return result;

        // Any other token type, such as a string or a number, makes this cast throw
        // InvalidCastException.
        var jObject = (JObject)token;

        var imagePathsToken = jObject.GetValue("ImagePaths", System.StringComparison.OrdinalIgnoreCase);
        var layersToken = jObject.GetValue("Layers", System.StringComparison.OrdinalIgnoreCase);

        if (imagePathsToken != null)
            result.ImagePaths = imagePathsToken.ToObject<List<ResolvedDockerImage>>();
        if (layersToken != null)
            result.Layers = layersToken.ToObject<IDictionary<string, ContainerLayer>>();

        return result;
    }

    /// <summary>
    /// With CanWrite false, Newtonsoft serialises this type itself and never calls WriteJson.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        => throw new System.NotImplementedException();
}
