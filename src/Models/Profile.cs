namespace AlbeLia.Models
{
    /// <summary>
    /// The signed-in reader's profile as the backend sends it; Login stores each field in
    /// Properties.
    /// </summary>
    public class Profile
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string began { get; set; }
        public string completed { get; set; }
        public string dt_created { get; set; }
        public string dt_last_login { get; set; }
        public string last_read { get; set; }
        public string longest_run { get; set; }
        public string total_days { get; set; }
        public string total_years { get; set; }
    }
}
