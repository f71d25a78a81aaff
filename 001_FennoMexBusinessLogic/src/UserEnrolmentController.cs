/*
 * Runs user enrolment on a new EnrolmentServiceClient using the request stored in
 * Shared.UserEnrolRequest, which must be filled first. It also fetches enrolment configuration and
 * parses a pipe-delimited ID card string into Shared.IDCardDetails.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class UserEnrolmentController
    {
        public void ProcessUserEnrolment(IServiceDelegate<UserEnrolmentResponse> serviceDel)
        {
            try
            {
                new EnrolmentServiceClient().EnrolUser(serviceDel, Shared.UserEnrolRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void GetEnrolmentConfig(IServiceDelegate<EnrolmentCofigResponse> serviceDel)
        {
            try
            {
                new EnrolmentServiceClient().GetEnrolmentConfig(serviceDel);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Fields are read by position: surname, first names, gender, nationality, ID number, date
        /// of birth, country of birth, status, date of issue. Input "A|B|C|D|E|F|G|H|I" sets
        /// Surname "A" and returns "E", and extra parts are ignored. With fewer than nine parts,
        /// the earlier fields are already written when IndexOutOfRangeException is thrown. A null
        /// Shared.IDCardDetails throws before any field is set.
        /// </summary>
        public string  ProcessIDCard(string results)
        {
            try
            {
                // Null or empty input returns an empty string and leaves Shared.IDCardDetails
                // untouched.
                if (String.IsNullOrEmpty(results))
                {
                    return String.Empty;
                }
              
                String[] Idlist = results.Split('|');

                Shared.IDCardDetails.Surname = Idlist[0];
                Shared.IDCardDetails.FirstNames = Idlist[1];
                Shared.IDCardDetails.Gender = Idlist[2];
                Shared.IDCardDetails.Nationality = Idlist[3];
                Shared.IDCardDetails.IDNumber = Idlist[4];
                Shared.IDCardDetails.DateOfBirth = Idlist[5];
                Shared.IDCardDetails.CountryOfBirth = Idlist[6];
                Shared.IDCardDetails.Status = Idlist[7];
                Shared.IDCardDetails.DateOfIssue = Idlist[8];

                return Shared.IDCardDetails.IDNumber;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
