/*
 * Forwards person lookups to a new PersonServiceClient per call. These are either a filtered list
 * by client ID with a search option and value, or a single person by ID, and each has a Self
 * counterpart that calls the Self operation. Results return through the supplied delegate, and
 * exceptions propagate after the catch.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class PersonController
    {
        /// <summary>
        /// searchOption and value are passed on unchanged; PersonServiceClient decides how the
        /// integer selects a search.
        /// </summary>
        public void ReturnPersons(IServiceDelegate<PersonsResponse> serviceDel, string clientId, int searchOption, string value)
        {
            try
            {
                new PersonServiceClient().GetPersons(serviceDel, clientId, searchOption, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PersonId goes through without a null or empty check.
        /// </summary>
        public void ReturnPerson(IServiceDelegate<PersonResponse> serviceDel, string PersonId)
        {
            try
            {
                new PersonServiceClient().GetPerson(serviceDel, PersonId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReturnPersonsSelf(IServiceDelegate<PersonsResponse> serviceDel, string clientId, int searchOption, string value)
        {
            try
            {
                new PersonServiceClient().GetPersonsSelf(serviceDel, clientId, searchOption, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReturnPersonSelf(IServiceDelegate<PersonResponse> serviceDel, string PersonId)
        {
            try
            {
                new PersonServiceClient().GetPersonSelf(serviceDel, PersonId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
