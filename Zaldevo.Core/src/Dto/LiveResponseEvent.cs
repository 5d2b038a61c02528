using Newtonsoft.Json;

namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A CustomEvent init object: serializes as { "detail": ... }.
    /// </summary>
    public class LiveResponseEvent<T>
    {
        public LiveResponseEvent(T detail)
        {
            Detail = detail;
        }

        [JsonProperty("detail")]
        public T Detail { get; }
    }
}
