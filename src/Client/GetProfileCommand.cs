/*
 * Sends the "getprofile" command with no parameters. ParseResponse returns false on an error
 * answer and otherwise copies each result key into its public field, building the birth date from
 * three separate numbers.
 */
using System;
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Fetches the logged-in account's profile fields.
    /// </summary>
    public class GetProfileCommand : GhostData {
        public string Email;
        public string AcceptedInfos;
        public bool IsMale;
        public string FirstName;
        public string LastName;
        public DateTime BirthDate;
        public string Street;
        public string HouseNumber;
        public string City;
        public string PostalCode;
        public int CountryId;

        public GetProfileCommand(SceneState l) : base(l, "getprofile") {
        }

        public override bool ParseResponse() {
            if (HasError()) {
                // On an error answer no field is filled.
                return false;
            }
            GetResult("email", out Email);
            GetResult("infos", out AcceptedInfos);
            GetResult("male", out IsMale);
            GetResult("firstname", out FirstName);
            GetResult("lastname", out LastName);
            int day, month, year;
            GetResult("day", out day);
            GetResult("month", out month);
            GetResult("year", out year);
            // An invalid combination gives DateTime.MinValue instead of throwing. For example, day
            // 29, month 2, year 2001 fails the DaysInMonth check (28) and gives MinValue. The year
            // and month checks run first, so DaysInMonth is never called with year 0 or month 13,
            // values it would reject.
            BirthDate = year > 0 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month) ? new DateTime(year, month, day) : DateTime.MinValue;
            GetResult("street", out Street);
            GetResult("housenumber", out HouseNumber);
            GetResult("city", out City);
            GetResult("postalcode", out PostalCode);
            GetResult("country", out CountryId);
            return true;
        }
    }
}
