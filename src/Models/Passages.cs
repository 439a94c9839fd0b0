/*
 * Holds three passage texts as settable strings, each matched by its number to a name property.
 */
namespace AlbeLia.Models
{
    public partial class Passages
    {
        public string passage1 { get; set; }
        public string passage2 { get; set; }
        public string passage3 { get; set; }
        public string passageName1 { get; set; }
        public string passageName2 { get; set; }
        public string passageName3 { get; set; }
    }
}
