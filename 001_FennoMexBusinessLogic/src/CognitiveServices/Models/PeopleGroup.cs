/*
 * Static values naming the current client's person group, read from Shared.CurrentUser on every
 * access, plus the person id kept by the last registration.
 */
using System;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public static class PeopleGroup
    {        

        public static string PeopleGroupId
        {
            get
            {
                return Shared.CurrentUser.Officer.ClientId.ToString();
            }
        }
        public static string PeopleGroupName
        {
            get
            {
                return Shared.CurrentUser.Officer.ClientName;
            }
        }

        public static Guid PersonId;
    }
}
