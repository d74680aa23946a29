/*
 * Full registration form that adds real name, birth date, gender, postal address and country to
 * the fields of RegisterScreen. On activation it loads the country names from the string table,
 * sorts them and selects Country1. The arrow buttons step through the list, and
 * ButtonChooseCountry opens CountrySelectScreen, whose choice returns through OnCountryChanged.
 * ValidateForm runs every tick through the base class and colors each label. OnSubmit packs all
 * fields into one RegisterData for a register or update command. For existing accounts, a
 * GetProfileCommand transfer refills every field when it returns. In cheat mode, a button or the
 * '#' key fills empty fields with test values.
 */
using App.States;
using Ads;
using App2;
using Client;
using Core;
using H;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace App.Gameplay {
    public class RegisterDetailsScreen : RegisterScreen {
        public Magic.Gui.Unity.Controls.Button ButtonCountryNext;
        public Magic.Gui.Unity.Controls.Label LabelBirthDate;

        public TextInput TextInputName;
        public TextInput TextInputLastName;
        public TextInput TextInputBirthDay;
        public TextInput TextInputBirthMonth;
        public TextInput TextInputBirthYear;
        public RadioButton RadioButtonGenderM;
        public RadioButton RadioButtonGenderF;
        public TextInput TextInputStreet;
        public TextInput TextInputNr;
        public TextInput TextInputPlace;
        public TextInput TextInputPostcode;
        public Button ButtonChooseCountry;
        public Label LabelSelCountry;
        public Button ButtonCountryPrev;

        public Label LabelNameD;
        public Label LabelLastNameD;
        public Label LabelBirthDateD;
        public Label LabelGender;
        public Label LabelStreetD;
        public Label LabelNrD;
        public Label LabelPlaceD;
        public Label LabelPostcodeD;

        public Button ButtonDevFill;
        public Text TextHint;

        /// <summary>
        /// Country entries as (string key, translated name), sorted by CompareCountryKeys. The same
        /// list instance is handed to CountrySelectScreen so that indices match in both screens.
        /// </summary>
        private List<KeyValuePair<String, String>> countries;
        /// <summary>
        /// Index into countries of the selected entry; OnCountryChanged keeps it in range.
        /// </summary>
        private Int32 currentCountry;

        /// <summary>
        /// Fixed German culture used to parse the dotted birth date, independent of the device
        /// culture.
        /// </summary>
        private static CultureInfo de_culture = new CultureInfo("de-DE");
        /// <summary>
        /// Lower bound for birth dates; a date must be later than this to pass validation.
        /// </summary>
        private static DateTime minValue = new DateTime(1900, 1, 1);

        protected override void OnSubmit() {
            base.OnSubmit();

            XmlUserConfig userSetting = EngineCall<UserConfigStore>().GetConfig();
            XmlProfile currentXmlProfile = EngineCall<ProfileStore>().GetCurrentProfile();
            // Isocode is the number after "Country" in the selected key, so "Country49" gives 49.
            // Gender is true when the male button is checked. The birth date parts are sent as the
            // raw input texts.
            RegisterData registerData = new RegisterData {
                NicknameNew = TextInputNickname.GetText(),
                PasswordNew = GetPassword(),
                EmailNew = TextInputEmail.GetText(),
                First = TextInputName.GetText(),
                Last = TextInputLastName.GetText(),
                Day = TextInputBirthDay.GetText(),
                Month = TextInputBirthMonth.GetText(),
                Year = TextInputBirthYear.GetText(),
                Isocode = Convert.ToInt32(countries[currentCountry].Key.Replace("Country", string.Empty)),
                Street = TextInputStreet.GetText(),
                HouseNumber = TextInputNr.GetText(),
                City = TextInputPlace.GetText(),
                PostalCode = TextInputPostcode.GetText(),
                Gender = RadioButtonGenderM.IsChecked(),
                Location = currentXmlProfile.Player.Location,
                EditionId = EngineCall<AppSettings>().edition.Id,
                LanguageId = userSetting.Language,
                PrivilegePackage = GetAcceptedInfoIds()
            };

            if (IsNewAccount) {
                EngineCall<StateNetworkTransfer>().AddRegisterCommand(registerData);
            } else {
                EngineCall<StateNetworkTransfer>().AddCommand(new UpdateProfileCommand(null, registerData));
            }

            PushState<StateNetworkTransfer>();
        }

        public override void OnChildRemoved(ControlNode child) {
            base.OnChildRemoved(child);

            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            // An aborted transfer, or one without a GetProfileCommand, leaves the form unchanged.
            if (transfer != null && !transfer.GetIsAborted()) {
                GetProfileCommand profileData = transfer.GetChildrenOfType<GetProfileCommand>();

                if (profileData != null) {
                    TextInputName.SetText(profileData.FirstName);
                    TextInputLastName.SetText(profileData.LastName);
                    TextInputEmail.SetText(profileData.Email);
                    // Both radio buttons are set explicitly so exactly one gender is checked after
                    // loading.
                    RadioButtonGenderM.SetChecked(profileData.IsMale);
                    RadioButtonGenderF.SetChecked(!profileData.IsMale);
                    // The birth date is split into unpadded numbers, so day 7 and month 3 give "7"
                    // and "3", which the d.M.yyyy check in ValidateForm accepts.
                    TextInputBirthDay.SetText(profileData.BirthDate.Day.ToString());
                    TextInputBirthMonth.SetText(profileData.BirthDate.Month.ToString());
                    TextInputBirthYear.SetText(profileData.BirthDate.Year.ToString());
                    TextInputStreet.SetText(profileData.Street);
                    TextInputNr.SetText(profileData.HouseNumber);
                    TextInputPlace.SetText(profileData.City);
                    TextInputPostcode.SetText(profileData.PostalCode);
                    SetAcceptedInfos(profileData.AcceptedInfos);

                    // The stored country id is matched against the keys by rebuilding "Country" +
                    // id. If none matches, the previous selection and label stay.
                    for (Int32 i = 0; i < countries.Count; i++) {
                        KeyValuePair<String, String> country = countries[i];
                        if (country.Key == "Country" + profileData.CountryId) {
                            LabelSelCountry.SetText(countries[currentCountry = i].Value);
                            break;
                        }
                    }
                }
            }
        }

        public override void OnActivate() {
            base.OnActivate();

            // Keys must be exactly "Country" followed by digits, such as "Country12"; "CountryX"
            // and "Country12a" are excluded.
            countries = StringTable.FindByKeyPattern("^Country\\d+$");
            // Sorting must happen before the default search below, since currentCountry is an
            // index into the sorted list.
            countries.Sort(CompareCountryKeys);

            // find and show first country
            for (Int32 i = 0; i < countries.Count; i++) {
                KeyValuePair<String, String> country = countries[i];
                // If no Country1 key exists, currentCountry keeps its previous value and the label
                // is not set here.
                if (country.Key == "Country1") {
                    LabelSelCountry.SetText(countries[currentCountry = i].Value);
                    break;
                }
            }            
            
            ButtonCountryPrev.Click = new Action<Button>(ButtonCountryPrev_OnClick);
            ButtonCountryNext.Click = new Action<Button>(ButtonCountryNext_OnClick);
            ButtonChooseCountry.Click = new Action<Button>(ButtonChooseCountry_OnClick);
            
            // Password inputs show only for new accounts until ButtonChangePwd reveals them.
            CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = IsNewAccount;
            CanvasPasswordInvisible.IsVisible = !IsNewAccount;
            ButtonChangePwd.Click = new Action<Button>(ButtonChangePwd_OnClick);

            // The developer fill controls are shown only when the Cheats debug flag is set.
            ButtonDevFill.IsVisible = TextHint.IsVisible = Logger.IsFlagSet(DebugFlags.Cheats);
            TextHint.SetText("Dev-Mode: press '#' or use button below to fill inputs.");
            ButtonDevFill.Click = new Action<Button>(ButtonDevFill_Click);

            // For an existing account, the nickname is locked and the stored profile is requested;
            // its arrival fills the form in OnChildRemoved.
            if (!IsNewAccount) {
                TextInputNickname.SetText( EngineCall<ProfileStore>().GetCurrentProfile().Player.Nickname );
                TextInputNickname.SetEnabledSelf(false);
                LabelNicknameD.IsVisible = false;
                LabelTitel.SetText(StringTable.Translate(LabelTitel.GetFullId() + ".Change"));

                EngineCall<StateNetworkTransfer>().AddCommand(new GetProfileCommand(null));
                PushState<StateNetworkTransfer>();
            }
        }

        public override void OnCountryChanged(Int32 index) {
            // Wraps one step past either end: with 10 countries, index -1 becomes 9 and index 10
            // becomes 0.
            currentCountry = (index + countries.Count) % countries.Count;
            LabelSelCountry.SetText( countries[currentCountry].Value );
        }        

        public override void Tick() {
            base.Tick();

            // Typing '#' in cheat mode fills the empty inputs, the same as ButtonDevFill does.
            if (Logger.IsFlagSet(DebugFlags.Cheats) && KeyBindings.GetKeyUp() && UnityEngine.Input.inputString == "#") {
                fillInput();
            }
        }

        /// <summary>
        /// Orders Country5 after every other entry and all others by their translated name with
        /// string.CompareTo, so the list follows the display names rather than the numeric keys.
        /// </summary>
        private static Int32 CompareCountryKeys(KeyValuePair<String, String> f1, KeyValuePair<String, String> f2)
        {
            if (f1.Key == "Country5") return 1;    // Sort country 5 down
            if (f2.Key == "Country5") return -1;   // Sort country 5 down
            return f1.Value.CompareTo(f2.Value);
        }

        /// <summary>
        /// Test values go only into empty inputs, and the password inputs are made readable so the
        /// filled values can be seen. Gender is set to male only when neither button is checked.
        /// </summary>
        private void fillInput() {
            fillToInput(TextInputPassword, "123456");
            fillToInput(TextInputConfirm, "123456");
            TextInputPassword.InvisibleInput = false;
            TextInputConfirm.InvisibleInput = false;
            fillToInput(TextInputName, "123456");
            fillToInput(TextInputLastName, "123456");
            fillToInput(TextInputEmail, "123456@mail.example");                
            if(RadioButtonGenderM.IsChecked() == false && RadioButtonGenderF.IsChecked() == false)
                RadioButtonGenderM.SetChecked(true);       
            fillToInput(TextInputBirthDay, "1");
            fillToInput(TextInputBirthMonth, "1");
            fillToInput(TextInputBirthYear, "1980");
            fillToInput(TextInputStreet, "123456");
            fillToInput(TextInputNr, "123456");
            fillToInput(TextInputPlace, "123456");
            fillToInput(TextInputPostcode, "123456");
        }

        private void fillToInput(TextControl input, String value) {
            if(string.IsNullOrEmpty(input.GetText())) {
                input.SetText(value);
            }
        }

        protected override Boolean ValidateForm()
        {
            // Each field is checked and its label colored before the results are combined, so
            // every label is updated on each call, not only up to the first failure.
            bool fnameValid = TextInputName.AcceptChanges();
            LabelNameD.SetTextColor(fnameValid ? ValidColor : ErrorColor);
            
            bool lnameValid = TextInputLastName.AcceptChanges();
            LabelLastNameD.SetTextColor(lnameValid ? ValidColor : ErrorColor);
            
            DateTime dateTime;
            // The three parts must each pass AcceptChanges and join into a real date between
            // minValue and now. Day 31 with month 4 fails TryParseExact, since that month has 30
            // days.
            bool dateValid = TextInputBirthDay.AcceptChanges()
                && TextInputBirthMonth.AcceptChanges()
                && TextInputBirthYear.AcceptChanges()
                && DateTime.TryParseExact(
                    TextInputBirthDay.GetText() + "." + TextInputBirthMonth.GetText() + "." + TextInputBirthYear.GetText(),
                    "d.M.yyyy", de_culture, DateTimeStyles.None, out dateTime
                )
                && dateTime < DateTime.Now
                && dateTime > minValue;
            LabelBirthDateD.SetTextColor(dateValid ? ValidColor : ErrorColor);
            
            bool genderValid = RadioButtonGenderF.IsChecked() || RadioButtonGenderM.IsChecked();
            LabelGender.SetTextColor(genderValid ? ValidColor : ErrorColor);
            
            bool streetValid = TextInputStreet.AcceptChanges();
            LabelStreetD.SetTextColor(streetValid ? ValidColor : ErrorColor);
            
            bool nrValid = TextInputNr.AcceptChanges();
            LabelNrD.SetTextColor(nrValid ? ValidColor : ErrorColor);
            
            bool placeValid = TextInputPlace.AcceptChanges();
            LabelPlaceD.SetTextColor(placeValid ? ValidColor : ErrorColor);
            
            bool postCodeValid = PostCodeInputValid();
            LabelPostcodeD.SetTextColor(postCodeValid ? ValidColor : ErrorColor);

            // The base checks for nickname, password, confirm and email are combined with the
            // detail checks; the base call also recolors its own labels.
            return base.ValidateForm() && fnameValid && lnameValid && dateValid && genderValid && streetValid && nrValid && placeValid && postCodeValid;
        }

        private Boolean PostCodeInputValid()
        {
            string postCode = TextInputPostcode.GetText();
            bool matches = false;
            // The text must begin with 3 to 12 letters, digits, whitespace or hyphens, such as
            // "12345" or "AB1 2CD", and then pass AcceptChanges.
            if (postCode != null)
                matches = Regex.IsMatch(postCode, "^[A-Za-z0-9\\s\\-]{3,12}");
            return matches && TextInputPostcode.AcceptChanges();
        }

        #region Event handlers

        private void ButtonCountryPrev_OnClick(Button source) {
            // currentCountry is changed first and then normalized by OnCountryChanged, which wraps
            // -1 to the last entry.
            OnCountryChanged(currentCountry -= 1);
        }

        private void ButtonCountryNext_OnClick(Button source) {
            OnCountryChanged(currentCountry += 1);
        }

        private void ButtonChooseCountry_OnClick(Button source) {
            // CountrySelectScreen gets this sorted list before it is pushed, so its button indices
            // map straight back to currentCountry.
            EngineCall<CountrySelectScreen>().countries = countries;
            PushState<CountrySelectScreen>();
        }
        #endregion
        private void ButtonChangePwd_OnClick(Button source)
        {
            // Reveals empty password inputs so a new password is entered; GetPassword then hashes
            // the typed text instead of using the stored password.
            CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = true;
            CanvasPasswordInvisible.IsVisible = false;
            TextInputPassword.SetText(string.Empty);
            TextInputConfirm.SetText(string.Empty);
        }
        private void ButtonDevFill_Click(Button source) {
            fillInput();
        }

    }
}
