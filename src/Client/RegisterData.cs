/*
 * A plain field holder that callers fill and RegisterCommand reads, sending each field as one
 * parameter.
 */
namespace Client {
    /// <summary>
    /// The account fields of a registration or profile update.
    /// </summary>
    public class RegisterData {
        public string NicknameNew;
        public string PasswordNew;
        public string EmailNew;
        public string First;
        public string Last;
        /// <summary>
        /// Day, month and year are strings here, while the profile answer reads them as integers.
        /// </summary>
        public string Day;
        public string Month;
        public string Year;
        public int Isocode;
        public string Street;
        public string HouseNumber;
        public string City;
        public string PostalCode;
        public bool Gender;
        public int Location;
        public string EditionId;
        public string LanguageId;
        public string PrivilegePackage;
    }
}
