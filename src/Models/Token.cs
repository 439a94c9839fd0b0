namespace AlbeLia.Models
{
    /// <summary>
    /// The backend's answer to /Token; only the bearer token is read.
    /// </summary>
    public class Token
    {
        public string access_token { get; set; }
    }
}
