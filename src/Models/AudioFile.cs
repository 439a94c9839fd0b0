/*
 * Plain data holder with two settable string properties, dt_code and filedata.
 */
namespace AlbeLia.Models
{
    public class AudioFile
    {
        public string dt_code { get; set; }

        public string filedata { get; set; }


    }

}
