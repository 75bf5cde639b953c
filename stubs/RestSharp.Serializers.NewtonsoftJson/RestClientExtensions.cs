// Stand-in for RestSharp.Serializers.NewtonsoftJson, whose served version needs RestSharp 108: the same call for RestSharp 106.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson;

public static class RestClientExtensions
{
    public static IRestClient UseNewtonsoftJson(this IRestClient client) => client.UseSerializer(() => new JsonNetSerializer());
}

public sealed class JsonNetSerializer : IRestSerializer
{
    public string[] SupportedContentTypes { get; } = ["application/json", "text/json", "text/x-json", "*+json"];
    public DataFormat DataFormat => DataFormat.Json;
    public string ContentType { get; set; } = "application/json";

    /// <summary>
    /// Uses Json.NET default settings; the library's own serializer instead camel-cases names and
    /// leaves out nulls.
    /// </summary>
    public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    public string Serialize(Parameter parameter) => JsonConvert.SerializeObject(parameter.Value);
    public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content)!;
}
