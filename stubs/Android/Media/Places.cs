// Stand-in for the geocoder behind Xamarin.Essentials.Geocoding: a small table of places (a central
// street in each city). Country names match the app's Assets/CountryList.json, except Lesotho's, which it does not list.
namespace Xamarin.Essentials
{
    static class Places
    {
        /// <summary>
        /// Only these eleven placemarks exist here, each with house number "1", whereas
        /// Xamarin.Essentials geocoding asks the platform's geocoder service, which can return
        /// placemarks for places anywhere.
        /// </summary>
        internal static readonly Placemark[] All =
        {
            Place(-26.2041, 28.0473, "South Africa", "Gauteng", "City of Johannesburg", "Johannesburg", "Marshalltown", "Main Street", "1"),
            Place(-25.7461, 28.1881, "South Africa", "Gauteng", "City of Tshwane", "Pretoria", "Pretoria Central", "Church Street", "1"),
            Place(-33.9249, 18.4241, "South Africa", "Western Cape", "City of Cape Town", "Cape Town", "Cape Town City Centre", "Adderley Street", "1"),
            Place(-29.8587, 31.0218, "South Africa", "KwaZulu-Natal", "eThekwini", "Durban", "Durban Central", "Anton Lembede Street", "1"),
            Place(-24.6282, 25.9231, "Botswana", "South-East District", "Gaborone", "Gaborone", "Main Mall", "Khama Crescent", "1"),
            Place(-22.5609, 17.0658, "Namibia", "Khomas", "Windhoek", "Windhoek", "Windhoek Central", "Independence Avenue", "1"),
            Place(-17.8252, 31.0335, "Zimbabwe", "Harare Province", "Harare", "Harare", "Harare CBD", "Samora Machel Avenue", "1"),
            Place(-29.3151, 27.4869, "Lesotho", "Maseru District", "Maseru", "Maseru", "Maseru Central", "Kingsway", "1"),
            Place(-1.2921, 36.8219, "Kenya", "Nairobi County", "Nairobi", "Nairobi", "Central Business District", "Kenyatta Avenue", "1"),
            Place(53.3498, -6.2603, "Ireland", "County Dublin", "Dublin City", "Dublin", "North City", "O'Connell Street Upper", "1"),
            Place(51.5074, -0.1278, "United Kingdom", "England", "Greater London", "London", "Westminster", "Whitehall", "1"),
        };

        static Placemark Place(double latitude, double longitude, string countryName, string adminArea, string subAdminArea,
                               string locality, string subLocality, string thoroughfare, string subThoroughfare) =>
            new Placemark
            {
                Location = new Location(latitude, longitude),
                CountryName = countryName, AdminArea = adminArea, SubAdminArea = subAdminArea,
                Locality = locality, SubLocality = subLocality, Thoroughfare = thoroughfare, SubThoroughfare = subThoroughfare,
            };
    }
}
