namespace MelveVia.Web.API
{
    /// <summary>
    /// A body that answers a request with a message instead of the action's result (the Flamingo
    /// restriction writes one).
    /// </summary>
    public class ApiResponseDTO<T>
    {
        public ApiResponseDTO(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public T? Data { get; set; }
    }
}
