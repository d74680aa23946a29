/*
 * Builds a "register" command that sends every RegisterData field as a named parameter and keeps
 * the RegisterData in Data. The protected constructor lets a subclass send the same fields under
 * another command name.
 */
using i;
using Startup;

namespace Client {
    /// <summary>
    /// Registers a new account; DigaCommandSender takes its nickname and password as the
    /// connection's credentials when it succeeds.
    /// </summary>
    public class RegisterCommand : GhostData {
        public RegisterData Data;

        public RegisterCommand(SceneState l, RegisterData m) : this(l, "register", m) {
        }

        /// <summary>
        /// n must not be null, because its fields are read right away.
        /// </summary>
        protected RegisterCommand(SceneState l, string m, RegisterData n) : base(l, m) {
            Data = n;
            AddParameter("nickname", n.NicknameNew);
            AddParameter("password", n.PasswordNew);
            AddParameter("email", n.EmailNew);
            AddParameter("firstname", n.First);
            AddParameter("lastname", n.Last);
            AddParameter("day", n.Day);
            AddParameter("month", n.Month);
            AddParameter("year", n.Year);
            // Parameter names don't always match field names: "country" gets Isocode, "male"
            // Gender, "infos" PrivilegePackage, "edition" EditionId.
            AddParameter("country", n.Isocode);
            AddParameter("street", n.Street);
            AddParameter("housenumber", n.HouseNumber);
            AddParameter("city", n.City);
            AddParameter("postalcode", n.PostalCode);
            AddParameter("male", n.Gender);
            AddParameter("location", n.Location);
            AddParameter("edition", n.EditionId);
            AddParameter("language", n.LanguageId);
            AddParameter("infos", n.PrivilegePackage);
        }
    }
}
