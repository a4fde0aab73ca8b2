/*
 * Carries the status, raw body and headers of a failed API call. The message includes the status
 * and at most the first 1024 characters of the body, or '(null)' when the body is empty.
 * ResponseText keeps the full body, and ToString prints it before the base text.
 */
namespace Cymevex.Alto.Plugins.Optimizely.Apis;

public class ApiException : Exception
{
    public int StatusCode { get; }
    public string? ResponseText { get; }
    public IReadOnlyDictionary<string, IEnumerable<string>>? Headers { get; private set; }

    public ApiException(string message, int statusCode, string? responseText, IReadOnlyDictionary<string, IEnumerable<string>>? headers, Exception? innerException)
        : base(message + "\nStatus: " + statusCode + "\nResponse: \n" + (string.IsNullOrEmpty(responseText) ? "(null)" : responseText[..Math.Min(responseText.Length, 1024)]), innerException)
    {
        StatusCode = statusCode;
        ResponseText = responseText;
        Headers = headers;
    }

    public override string ToString()
    {
        return "HTTP ResponseText: \n" + ResponseText + "\n" + base.ToString();
    }
}
