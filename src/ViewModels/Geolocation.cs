/*
 * Internal class in the view-model namespace with no members.
 */
namespace AlbeLia.ViewModels
{
    class Geolocation
    {

     

    }
}
