/*
 * Base class for clients of the asset library's web API. The settings and the HttpClient are taken
 * once in the constructor, for the site that is current at that time. A GET joins BaseUrl, the
 * relative path and a resolveBehaviors parameter, then adds the JSON accept, customer alias and
 * bearer key headers. It returns the deserialized body on 200 and throws ApiException otherwise.
 * ToQueryString and ConvertToString turn an object's public properties into query text for
 * callers.
 */
using System.Collections;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Web;

using Cymevex.Alto.Plugins.Optimizely.Configuration;

namespace Cymevex.Alto.Plugins.Optimizely.Apis;

public class ApiClientBase
{
    private readonly CymevexOptions _cymevexOptions;
    
    protected HttpClient HttpClient { get; }

    /// <summary>
    /// Leading and trailing slashes are removed, so request paths must start with one: base 'api/'
    /// becomes 'api', and with '/contents/5' gives 'api/contents/5'.
    /// </summary>
    public string BaseUrl => _cymevexOptions.Api?.BaseUrl.Trim('/') ?? string.Empty;
    /// <summary>
    /// When Api is unset these three return null. CreateHttpRequestMessage and GetAsync test for
    /// null to skip the header or the parameter.
    /// </summary>
    public string CustomerAlias => _cymevexOptions.Api?.CustomerAlias!;
    public string ApiKey => _cymevexOptions.Api?.ApiKey!;
    public string ResolveBehavior => _cymevexOptions.Api?.ResolveBehaviors!;
    public ApiClientBase(ICymevexOptionsManager cymevexOptionsManager, IHttpClientFactory httpClientFactory)
    {
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        HttpClient = httpClientFactory.CreateClient();
    }

    /// <summary>
    /// Sets only the headers that every call shares; the caller sets the method and URI.
    /// </summary>
    protected HttpRequestMessage CreateHttpRequestMessage(CancellationToken cancellationToken)
    {
        var request = new HttpRequestMessage();

        request.Headers.Accept.Add(new("application/json"));

        if (!string.IsNullOrEmpty(CustomerAlias)) { request.Headers.TryAddWithoutValidation("Picturepark-CustomerAlias", CustomerAlias); }
        // Only null skips the header, so an empty key still sends an empty Bearer value.
        if (ApiKey != null)
        {
            request.Headers.Authorization = new("Bearer", ApiKey);
        }

        return request;
    }

    protected async Task<TResponse?> GetAsync<TResponse>(string requestUrl, CancellationToken cancellationToken = default)
    {
        var urlBuilder = new StringBuilder();
        urlBuilder.Append(BaseUrl).Append(requestUrl);

        if (ResolveBehavior != null)
        {
            // Chooses '&' when the path already has a query: '/contents?x=1' becomes
            // '/contents?x=1&resolveBehaviors=...'. The behavior list itself is not URL-encoded.
            urlBuilder.Append(requestUrl.Contains('?') ? '&' : '?');
            urlBuilder.Append("resolveBehaviors=" + ResolveBehavior);
        }

        // RelativeOrAbsolute still accepts the string when BaseUrl is empty and only the path
        // remains.
        var url = new Uri(urlBuilder.ToString(), UriKind.RelativeOrAbsolute);

        using (var request = CreateHttpRequestMessage(cancellationToken))
        {
            request.Method = HttpMethod.Get;
            request.RequestUri = url;

            // ResponseHeadersRead returns once the headers arrive. The body is then read inside
            // this using block, either for deserializing or for error text, before the response is
            // disposed.
            using (var response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                Dictionary<string, IEnumerable<string>> headers = GetHeaders(response);

                var status = response.StatusCode;
                var statusCode = (int)status;

                // Only 200 yields a value. 400, 401 and 403 throw without reading the body. Every
                // other code, including other 2xx codes such as 204, reads the body into the
                // exception.
                switch (status)
                {
                    case HttpStatusCode.OK:
                        return await DeserializeResponseAsync<TResponse>(response, headers, cancellationToken);
                    case HttpStatusCode.BadRequest:
                        throw new ApiException("Bad request", statusCode, null!, headers, null!);
                    case HttpStatusCode.Unauthorized:
                        throw new ApiException("Unauthenticated", statusCode, null!, headers, null!);
                    case HttpStatusCode.Forbidden:
                        throw new ApiException("Unauthorized", statusCode, null!, headers, null!);
                    default:
                        var responseText = await response.Content.ReadAsStringAsync(cancellationToken);
                        throw new ApiException("The HTTP status code of the response was not expected (" + statusCode + ").", statusCode, responseText, headers, null!);
                }
            }
        }
    }

    /// <summary>
    /// Merges response and content headers. A name present in both keeps the response header's
    /// values, because TryAdd skips keys that already exist.
    /// </summary>
    protected virtual Dictionary<string, IEnumerable<string>> GetHeaders(HttpResponseMessage responseMessage)
    {
        var headers = responseMessage.Headers.ToDictionary(header => header.Key, header => header.Value);
        foreach (var item in responseMessage.Content.Headers) { headers.TryAdd(item.Key, item.Value); }
        
        return headers;
    }

    /// <summary>
    /// Uses the default System.Text.Json options, so property names match case-sensitively. A body
    /// of 'null' returns the default of TResponse.
    /// </summary>
    protected virtual async Task<TResponse?> DeserializeResponseAsync<TResponse>(HttpResponseMessage responseMessage, IReadOnlyDictionary<string, IEnumerable<string>> headers, CancellationToken cancellationToken)
    {
        var responseText = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
        try
        {
            return JsonSerializer.Deserialize<TResponse>(responseText);
        }
        catch (JsonException exception)
        {
            // Invalid JSON becomes an ApiException that keeps the status and the JsonException as
            // inner exception, but not the body text.
            throw new ApiException("Could not deserialize the response text content as " + typeof(TResponse).FullName + ".", (int)responseMessage.StatusCode, string.Empty, headers, exception);
        }
    }

    /// <summary>
    /// Emits Name=value pairs for public properties that are not null, with no leading '?'. A value
    /// such as new { Ids = new[] {1, 2}, On = true } gives pairs like 'Ids[0]=1', 'Ids[1]=2' and
    /// 'On=true'.
    /// </summary>
    protected virtual string ToQueryString(object input)
    {
        var properties = input.GetType().GetProperties();
        var queryStringParts = new List<string>();

        foreach (var property in properties)
        {
            var value = property.GetValue(input, null);
            if (value is null) continue;

            // Tests the declared property type. An object-typed property holding an array
            // therefore takes the single-value branch, where ConvertToString joins the items with
            // commas.
            if (value is not string && property.PropertyType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
            {
                var index = 0;
                foreach (var item in (IEnumerable)value) { queryStringParts.Add($"{property.Name}[{index++}]={HttpUtility.UrlEncode(ConvertToString(item))}"); }
            }
            else { queryStringParts.Add(property.Name + "=" + HttpUtility.UrlEncode(ConvertToString(value))); }
        }

        return string.Join("&", queryStringParts);
    }

    /// <summary>
    /// Booleans are lowercased and enums use their member name. Arrays are joined with commas after
    /// dropping null items. Anything else goes through Convert.ToString with the current culture.
    /// </summary>
    protected virtual string? ConvertToString(object value)
    {
        if (value is null) return null;
        if (value is bool b) return b.ToString().ToLowerInvariant();
        
        if (value is Enum enumValue) return ConvertEnumToString(enumValue);
        if (value.GetType().IsArray)
        {
            var array = ((Array)value).OfType<object>();
            return string.Join(',', array.Select(ConvertToString).Where(e => e != null));
        }

        return Convert.ToString(value);
    }

    protected virtual string ConvertEnumToString(Enum enumValue)
    {
        // A value with no defined member, such as a combined flags value, becomes an empty string.
        var name = Enum.GetName(enumValue.GetType(), enumValue);
        return name is null ? string.Empty : name;
    }
}
