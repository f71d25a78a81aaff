/*
 * Bundles the product, client and country lists for enrolment set-up; Country pairs a display name
 * with a code.
 */
using FennoMex.ServiceModel.Model;
using System;
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class EnrolmentCofigResponse {

        public List<Product> ProductList { get; set; }
        public List<Client> ClientList { get; set; }
        public List<Country> CountriesList { get; set; }
    }
    public class Country
    {
        public String CountryName { get; set; }

        public String CountryCode { get; set; }
}
}
