/*
 * Lets the user create or edit a person, with their name, primary address, phone-type numbers,
 * communication and statement preferences, roles and notes. OnCreate fills the private fields,
 * either from the local SQL tables for an existing id or with defaults for a new person, and then
 * BuildTable turns those fields into sections of tappable cells. Each tap handler prompts for a
 * value, writes it to the matching field, updates its cell and refreshes the adapter, so the
 * fields are the working copy that Save reads. Numbers are edited in PersonEditCommsActivty and
 * come back through OnActivityResult. Save validates the fields, sends them to the web API, and
 * then replaces this person's local rows with what the server returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using AldeTro.Data.Tables;
using AldeTro.Data;
using System.Threading.Tasks;
using AldeTro.UI.ListTemplate;
using AldeTro.Composites;
using System.Net.Mail;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// The screen is locked to portrait, and the label is only replaced by "Edit Person" in
    /// OnCreate when an id is passed.
    /// </summary>
    [Activity(Label = "Add Person", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PersonEditActivity : AldeTroListActivity
    {
        public const int ADDPERSONCODE=9977;
        /// <summary>
        /// Holds the intent extra key used by Start and read back in OnCreate.
        /// </summary>
        public static class Args
        {
            public const string PersonId = "PersonId";
        }
        private const int COMMS_ID_PRINT_AND_POST=-200;
        private const int COMMS_ID_EMAIL=-100;
        /// <summary>
        /// Request codes for PersonEditCommsActivty; OnActivityResult uses them to tell an edit of
        /// a listed number from a new one.
        /// </summary>
        private const int COMMS_EXISTING_UPDATED=9988;
        private const int COMMS_NEW_UPDATED=9987;
        /// <summary>
        /// Set only in OnCreate when no id is given; the role dialog uses it to skip expiring
        /// stored roles for a person who has none yet.
        /// </summary>
        private bool _isNewPerson = false;

        private int _personID;
        private string _salutation;
        private string _title;
        private string _firstName;
        private string _middleName;
        private string _surname;
        private string _organisation;
        private string _comments;
        private string _abn;
        private string _displayName;
        private string _email;
        private string _emailAlternate;
        private bool _receiveStmtFromTalroto;
        private int? _preferredCommID;
        private string _keyword;
        private bool _gstRegistered;
        private bool _emailPreference;

        private string _address_line1;
        private string _address_line2;
        private string _address_line3;
        private string _address_suburb;
        private string _address_state;
        private string _address_postcode;
        private string _address_country;

        /// <summary>
        /// The person's numbers as edited in this session; OnActivityResult adds and updates
        /// entries, and the long-press delete removes them.
        /// </summary>
        private List<CommsNumber> _commsNumbers;
        /// <summary>
        /// Saved numbers (CommsID above 0) that were removed here; Save passes them to the web API
        /// so the server deletes them too.
        /// </summary>
        private List<CommsNumber> _commsNumbersToDelete;
        /// <summary>
        /// Roles sent on save, including roles re-added with DateExpired set so their expiry is
        /// stored; only entries with DateExpired equal to DateTime.MinValue count as active.
        /// </summary>
        private List<PersonRole> _personRoles;
        /// <summary>
        /// The number whose cell was last tapped; OnActivityResult matches the edited result to it
        /// by reference.
        /// </summary>
        private CommsNumber _editedCommsNumber;

        /// <summary>
        /// The index order must match the send-by mapping in BuildTable: index 0 is
        /// COMMS_ID_PRINT_AND_POST and index 1 is COMMS_ID_EMAIL.
        /// </summary>
        static string[] CommunicationsSendByItems = new string[] {"Print and Post","Email"};

        /// <summary>
        /// Passing 0 as personID opens the screen for a new person, since OnCreate treats an id of
        /// 0 as new.
        /// </summary>
        public static void Start (Context context, int personID)
        {
            var intent = new Intent (context, typeof(PersonEditActivity));
            intent.PutExtra (Args.PersonId, personID);
            context.StartActivity (intent);
        }

        /// <summary>
        /// Raised only after the web save and the local commit have both succeeded, just before the
        /// activity finishes.
        /// </summary>
        public event Action PersonSaved;

        /// <summary>
        /// Stays null until the end of BuildTable, which lets ReBuildNumberSection skip its refresh
        /// during the first build.
        /// </summary>
        TableRoot Root;
        TableSection NumbersSection;

        protected override void OnCreate (Android.OS.Bundle bundle)
        {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.PersonEditView);
            _commsNumbers = new List<CommsNumber>();
            _personRoles = new List<PersonRole> ();
            _commsNumbersToDelete = new List<CommsNumber>();
            //set default preferred Comms Number to mail
            _preferredCommID = COMMS_ID_PRINT_AND_POST;
            // A missing extra also reads as 0 and so starts a new person.
            _personID = Intent.GetIntExtra (Args.PersonId, 0);
            //id passed or new person
            if (_personID == 0) {
                _isNewPerson = true;
                // Single throws unless exactly one role is described as "Owner", so a new person
                // always starts with that one role, effective now.
                var ownerRole = App.Data.TalrotoSql.Roles.Single (r => r.RoleDescription=="Owner");
                var pr = new PersonRole(){RoleID = ownerRole.RoleID, DateEffective=DateTime.Now};
                _personRoles.Add (pr);
            } else {
                this.Title = "Edit Person";
                // The id is expected to exist locally, because the fields below are read from
                // person without a null check.
                var person = App.Data.TalrotoSql.People.FirstOrDefault (p => p.PersonID == _personID);
                //Populate from database
                _personID = person.PersonID;
                _salutation = person.Salutation;
                _title = person.Title;
                _firstName = person.FirstName;
                _middleName = person.MiddleName;
                _surname = person.Surname;
                _organisation = person.Organisation;
                _comments = person.Comments;
                _abn = person.ABN;
                _displayName = person.DisplayName;
                _email = person.Email;
                _emailAlternate = person.emailAlternate;
                _receiveStmtFromTalroto = person.ReceiveStmtFromTalroto;
                _keyword = person.eRacingKeyword;
                // Replaces the print-and-post default set above with the stored value, which may
                // be null or the CommsID of a number.
                _preferredCommID = person.PreferredCommID;
                _gstRegistered = person.gstRegistered;
                _emailPreference = person.EmailPreference;
                // Only the primary address is loaded; without one, the address fields stay null
                // and Save sends an empty address.
                var address = App.Data.TalrotoSql.Addresses.SingleOrDefault(a => a.PersonID==_personID && a.PrimaryAddress);
                if (address != null) {
                    _address_line1 = address.Address1;
                    _address_line2 = address.Address2;
                    _address_line3 = address.Address3;
                    _address_suburb = address.Suburb;
                    _address_state = address.State;
                    _address_postcode = address.PostCode;
                    _address_country = address.Country;
                }
                // Only active roles are loaded, so roles that have already expired are never shown
                // or sent again.
                _personRoles = App.Data.TalrotoSql.PersonRoles.Where (pr => pr.PersonID == _personID && pr.DateExpired == DateTime.MinValue).ToList ();
                _commsNumbers = App.Data.TalrotoSql.CommsNumbers.Where(cm => cm.PersonID == _personID).ToList();
                _commsNumbersToDelete = new List<CommsNumber>();

            }



            // Must run after the fields are filled, because every cell takes its starting value
            // from them.
            BuildTable ();
        }

        void BuildTable ()
        {
            var listAdapter = new TableRoot ();
            var nameSection = new TableSection ("Name");

            // This cell shows _displayName as stored, but the first-name, surname and company
            // handlers replace its shown text with GenerateDisplayNameValue.
            var displayNameItem = new TextCell ("Display Name", _displayName);
            displayNameItem.Tapped += delegate {
                var items = new List<string> ();
                // Offers choices built from the current fields; for first name "A" and surname "B"
                // with no company, the list is "B, A", "A B", then "Other".
                if (!string.IsNullOrWhiteSpace (_firstName) && !string.IsNullOrWhiteSpace (_surname)) {
                    items.Add (_surname + ", " + _firstName);
                    items.Add (_firstName + " " + _surname);
                }
                if (!string.IsNullOrWhiteSpace (_organisation)) {
                    items.Add (_organisation);
                }
                // A custom name that is already stored is kept as a choice unless it matches one
                // already built, so the list has no duplicate.
                if (!string.IsNullOrWhiteSpace (_displayName) && !items.Contains (_displayName)) {
                    items.Add (_displayName);
                }
                items.Add ("Other");
                this.SelectSingleDialog ("Display Name", displayNameItem.Value, items.ToArray (), (index) => {
                    var item = items [index];
                    // "Other" is always the last entry and opens free text input, starting from
                    // the current display name.
                    if (item == "Other") {
                        this.PromptStringSingle("Enter Display Name", _displayName, (value)=>
                            {
                                _displayName = value;
                                displayNameItem.Value = value;
                                listAdapter.NotifyDataSetChanged ();
                            });
                    } else {
                        _displayName = item;
                        displayNameItem.Value =(item);
                        listAdapter.NotifyDataSetChanged ();
                    }
                });
            };

            var salutationItem = new TextCell ("Salutation", _salutation);
            salutationItem.Tapped += delegate {
                this.PromptStringSingle ("Salutation", _salutation, (val) => {
                    _salutation = val;
                    salutationItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            var titleItem = new TextCell ("Title", _title);
            titleItem.Tapped += delegate {
                this.PromptStringSingle ("Title", _title, (val) => {
                    _title = val;
                    titleItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var firstNameItem = new TextCell ("First Name", _firstName);
            firstNameItem.Tapped += delegate {
                this.PromptStringSingle ("First Name", _firstName, (val) => {
                    _firstName = val;
                    firstNameItem.Value =(val);
                    // Only changes what the cell shows; GenerateDisplayNameValue returns
                    // _displayName when it is set, so a chosen display name is not replaced by a
                    // name edit.
                    displayNameItem.Value = GenerateDisplayNameValue();
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var middleNameItem = new TextCell ("Middle Name", _middleName);
            middleNameItem.Tapped += delegate {
                this.PromptStringSingle ("Middle Name", _middleName, (val) => {
                    _middleName = val;
                    middleNameItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var surnameItem = new TextCell ("Surname", _surname);
            surnameItem.Tapped += delegate {
                this.PromptStringSingle ("Surname", _surname, (val) => {
                    _surname = val;
                    surnameItem.Value =( val);
                    displayNameItem.Value = GenerateDisplayNameValue();
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var companyItem = new TextCell ("Company", _organisation);
            companyItem.Tapped += delegate {
                this.PromptStringSingle ("Company", _organisation, (val) => {
                    _organisation = val;
                    companyItem.Value =( val);
                    displayNameItem.Value = GenerateDisplayNameValue();
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var abnItem = new TextCell ("ABN", _abn);
            abnItem.Tapped += delegate {
                // ABN and postcode use the numeric prompt; the other text fields take free text.
                this.PromptStringSingleNumeric ("ABN", _abn, (val) => {
                    _abn = val;
                    abnItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();

                });
            };


            nameSection.Add (salutationItem);
            nameSection.Add (titleItem);
            nameSection.Add (firstNameItem);
            nameSection.Add (middleNameItem);
            nameSection.Add (surnameItem);
            nameSection.Add (companyItem);
            nameSection.Add (abnItem);
            nameSection.Add (displayNameItem);
            listAdapter.Add (nameSection);

            var addressSection = new TableSection ("Address");
            var line1Item = new TextCell ("Line 1", _address_line1);
            line1Item.Tapped += delegate {
                this.PromptStringSingle ("Line 1", _address_line1, (val) => {
                    _address_line1 = val;
                    line1Item.Value =(val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            var line2Item = new TextCell ("Line 2", _address_line2);
            line2Item.Tapped += delegate {
                this.PromptStringSingle ("Line 2", _address_line2, (val) => {
                    _address_line2 = val;
                    line2Item.Value =(val);
                    listAdapter.NotifyDataSetChanged();

                }
                );
            };
            var line3Item = new TextCell ("Line 3", _address_line3);
            line3Item.Tapped += delegate {
                this.PromptStringSingle ("Line 3", _address_line3, (val) => {
                    _address_line3 = val;
                    line3Item.Value =(val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            var suburbItem = new TextCell ("Suburb", _address_suburb);
            suburbItem.Tapped += delegate {
                this.PromptStringSingle ("Suburb", _address_suburb, (val) => {
                    _address_suburb = val;
                    suburbItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();

                });
            };
            var stateItem = new TextCell ("State", _address_state);
            stateItem.Tapped += delegate {
                this.PromptStringSingle ("State", _address_state, (val) => {
                    _address_state = val;
                    stateItem.Value = (val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            var postcodeItem = new TextCell ("Postcode", _address_postcode);
            postcodeItem.Tapped += delegate {
                this.PromptStringSingleNumeric ("Postcode", _address_postcode, (val) => {
                    _address_postcode = val;
                    postcodeItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            var countryItem = new TextCell ("Country", _address_country);
            countryItem.Tapped += delegate {
                this.PromptStringSingle ("Country", _address_country, (val) => {
                    _address_country = val;
                    countryItem.Value =(val);
                    listAdapter.NotifyDataSetChanged();
                });
            };
            addressSection.Add (line1Item);
            addressSection.Add (line2Item);
            addressSection.Add (line3Item);
            addressSection.Add (suburbItem);
            addressSection.Add (stateItem);
            addressSection.Add (postcodeItem);
            addressSection.Add (countryItem);
            listAdapter.Add (addressSection);

            // Kept in a field so ReBuildNumberSection can clear and refill this section after
            // numbers change, without rebuilding the whole table.
            NumbersSection = new TableSection ("Numbers");
            ReBuildNumberSection ();
            listAdapter.Add (NumbersSection);


            var commsSection = new TableSection ("Communications");
            var emailItem = new TextCell ("Email", _email);
            emailItem.Tapped += delegate {
                this.PromptStringSingle ("Email", _email, value => {
                    _email = value;
                    emailItem.Value = (value);
                    listAdapter.NotifyDataSetChanged ();
                });
            };
            // Despite its name this holds the label to show; a positive id (a number) or a null id
            // leaves the cell empty.
            string commsSendByIndex = "";
            if (_preferredCommID.HasValue) {
                if(_preferredCommID<0) {
                    if(_preferredCommID==COMMS_ID_PRINT_AND_POST) {
                        commsSendByIndex = CommunicationsSendByItems [0];
                    } else if(_preferredCommID==COMMS_ID_EMAIL) {
                        commsSendByIndex= CommunicationsSendByItems [1];
                    }
                }
            }
            var commSendByItem = new TextCell ("Send By", commsSendByIndex);
            commSendByItem.Tapped += delegate {
                // Picking an entry sets _preferredCommID to the matching negative id, which
                // replaces any number that was the preferred method before.
                this.SelectSingleDialog ("Send By", commSendByItem.Value, CommunicationsSendByItems, (index) => {
                    if(index==0) {
                        _preferredCommID = COMMS_ID_PRINT_AND_POST;
                    } else if(index==1) {
                        _preferredCommID = COMMS_ID_EMAIL;
                    }
                    commSendByItem.Value = CommunicationsSendByItems[index];
                    listAdapter.NotifyDataSetChanged ();
                });
            };
            commsSection.Add (emailItem);
            commsSection.Add (commSendByItem);
            listAdapter.Add (commsSection);

            var statementSection = new TableSection ("Statements");
            var statementEmailItem = new TextCell ("Accounts Email", _emailAlternate);
            statementEmailItem.Tapped += delegate {
                this.PromptStringSingle ("Accounts Email", _emailAlternate, value => {
                    _emailAlternate = value;
                    statementEmailItem.Value = (value);
                    listAdapter.NotifyDataSetChanged ();
                });
            };
            var keywordItem = new TextCell ("Keyword",_keyword);
            keywordItem.Tapped += delegate {
                this.PromptStringSingle ("Keyword", _keyword, value => {
                    _keyword = value;
                    keywordItem.Value = (value);
                    listAdapter.NotifyDataSetChanged ();
                });
            };

            // Starts empty even for an existing person, so the current statement setting is not
            // shown until the user picks one.
            var statementSendByItem = new TextCell ("Send By",null);
            statementSendByItem.Tapped += delegate {
                var statementsSendByItems = new List<string>();
                statementsSendByItems.Add ("Print and Post");
                // "Email" is offered only when at least one address is filled, and "Both Emails"
                // only when both are; validateForm checks the same rules again at save time.
                if(!string.IsNullOrWhiteSpace(_email) || !string.IsNullOrWhiteSpace(_emailAlternate)){
                    statementsSendByItems.Add ("Email");
                }
                if(!string.IsNullOrWhiteSpace(_email) && !string.IsNullOrWhiteSpace(_emailAlternate)){
                    statementsSendByItems.Add("Both Emails");
                }
                this.SelectSingleDialog ("Send By", statementSendByItem.Value, statementsSendByItems.ToArray(), (index) => {
                    var item = statementsSendByItems[index];
                    // The two flags encode the choice: both false for print and post, only
                    // _receiveStmtFromTalroto true for email, and both true for both emails.
                    if(item=="Print and Post") {
                        _receiveStmtFromTalroto = false;
                        _emailPreference = false;
                    } else if(item=="Email") {
                        _receiveStmtFromTalroto = true;
                        _emailPreference = false;
                    } else if(item=="Both Emails") {
                        _receiveStmtFromTalroto=true;
                        _emailPreference=true;
                    }
                    statementSendByItem.Value = item;
                    listAdapter.NotifyDataSetChanged ();
                });
            };

            statementSection.Add (statementEmailItem);
            statementSection.Add (keywordItem);
            statementSection.Add (statementSendByItem);
            listAdapter.Add (statementSection);

            var otherSection = new TableSection ("Other");
            var gstRegisteredItem = new CheckBoxCell("GST Registered", null);
            gstRegisteredItem.IsChecked = _gstRegistered;
            gstRegisteredItem.Tapped += delegate{
                // The checkbox is toggled by hand on each tap, and the field copies the new state.
                gstRegisteredItem.IsChecked = !gstRegisteredItem.IsChecked;
                _gstRegistered = gstRegisteredItem.IsChecked;
                listAdapter.NotifyDataSetChanged ();
            };


            var roleItem = new TextCell ("Role", GetRolesDisplay());
            roleItem.Tapped += delegate {

                // Family Company is left out of the offered list, so it can't be granted or
                // removed from this screen.
                var roles = App.Data.TalrotoSql.Roles.Where(r=> !string.Equals(r.RoleDescription,"Family Company",StringComparison.OrdinalIgnoreCase)).OrderBy(o=> o.RoleDescription).Select(r=>r.RoleDescription).ToArray();
                var selectedRoles = GetRoles ();
                // Pre-ticks the roles the person holds now; a held role not in the list, such as
                // Family Company, gives IndexOf -1 and is skipped.
                var rolesSelectedArray = new bool[roles.Length];
                foreach (var selectedRole in selectedRoles) {

                    var selectedIndex = Array.IndexOf(roles,selectedRole);
                    if(selectedIndex>=0){
                        rolesSelectedArray[selectedIndex]=true;
                    }
                }

                this.SelectMultiDialog ("Roles", rolesSelectedArray, roles, (string[] selected) => {
                    var ownerSelected = selected.SingleOrDefault(s=> s=="Owner");
                    var suppliersSelected = selected.SingleOrDefault(s=> s=="Supplier");
                    // The choice is rejected as a whole, leaving _personRoles and the cell
                    // unchanged.
                    if (ownerSelected!=null && suppliersSelected!=null) {
                        UIUtil.ShowAlert (this, "Person/organisation cannot be an Owner and also be a Supplier");
                        return;
                    }

                    // Every selected role is rebuilt as a new entry effective now; for an existing
                    // person the merge below then restores the original start dates.
                    _personRoles = new List<PersonRole>();

                    foreach (var itemSelected in selected) {
                        // Assumes each offered description is found in Roles, as RoleID is read
                        // from the FirstOrDefault result without a null check.
                        _personRoles.Add (new PersonRole(){RoleID=App.Data.TalrotoSql.Roles.FirstOrDefault(r=>r.RoleDescription==itemSelected).RoleID, DateEffective=DateTime.Now});
                    }

                    //expire removed roles
                    if(!_isNewPerson){
                        // Existing active roles are merged into the new selection. A role that is
                        // kept takes its original DateEffective, so re-saving does not restart it.
                        // A role that was dropped gets DateExpired set and is added back, so the
                        // save sends its expiry rather than leaving it active. A role the dialog
                        // does not offer, such as Family Company, is added back unchanged.
                        foreach (var pr in App.Data.TalrotoSql.PersonRoles.Where(pr=> pr.PersonID==_personID && pr.DateExpired==DateTime.MinValue)) {
                            // Example: an existing person with an active Supplier role selects
                            // only Owner; Owner stays new and effective now, Supplier is found
                            // here as not kept, is given DateExpired and added back, and the cell
                            // then shows just "Owner".
                            var prNew = _personRoles.FirstOrDefault(personRole=> personRole.RoleID==pr.RoleID);
                            if(prNew!=null){
                                prNew.DateEffective=pr.DateEffective;
                            } else {
                                if(roles.Contains(App.Data.TalrotoSql.Roles.FirstOrDefault(r=> r.RoleID==pr.RoleID)?.RoleDescription))
                                    pr.DateExpired = DateTime.Now;
                                _personRoles.Add(pr);
                            }
                        }
                    }

                    // GetRolesDisplay drops entries with an expiry set, so roles just expired
                    // disappear from the cell while still being sent on save.
                    roleItem.Value = GetRolesDisplay();
                    listAdapter.NotifyDataSetChanged ();
                });
            };

            var commentsItem = new TextCell ("Notes", _comments);
            commentsItem.Tapped += delegate {
                this.PromptMessageText ("Notes", _comments, (value) => {
                    _comments = value;
                    commentsItem.Value = (value);
                    listAdapter.NotifyDataSetChanged ();
                });
            };

            otherSection.Add (gstRegisteredItem);
            otherSection.Add (roleItem);
            otherSection.Add (commentsItem);
            listAdapter.Add (otherSection);

            Root = listAdapter;
            ListAdapter =Root ;
        }

        void ReBuildNumberSection ()
        {
            // The section is cleared and refilled from _commsNumbers each time, so cells and their
            // tap handlers never refer to numbers that were removed.
            NumbersSection.RemoveAll ();

            foreach (var cn in _commsNumbers) {
                // The number is the cell title, and the description is its value, with "
                // (preferred)" added when the number is marked preferred.
                var commItem = new TextCell (cn.TheNumber, cn.Description +(cn.Preferred? " (preferred)":""));
                commItem.Tapped += delegate {
                    var intent = new Intent (this, typeof(PersonEditCommsActivty));
                    // The number's CommsID is passed so the editor can load it; the result is
                    // matched back to the tapped number in OnActivityResult.
                    intent.PutExtra ("commsId", cn.CommsID);
                    // Recorded before launching the editor so OnActivityResult can find the same
                    // object again, even when CommsID is 0.
                    _editedCommsNumber = cn;
                    StartActivityForResult (intent, COMMS_EXISTING_UPDATED);
                };
                commItem.LongClick+=delegate {
                    var items = new List<String> { "Delete"};
                    var builder = new Android.App.AlertDialog.Builder (this);
                    builder.SetItems (items.ToArray (), (object s, DialogClickEventArgs e) => {
                        if(e.Which==0) {
                            _commsNumbers.Remove(cn);
                            // Numbers never saved (CommsID 0) are just dropped, since the server
                            // has nothing to delete for them.
                            if(cn.CommsID>0){
                                _commsNumbersToDelete.Add(cn);
                            }
                            // When the deleted number was preferred, another number of the same
                            // type is made preferred.
                            if(cn.Preferred) {
                                DecideDefaultPreferredCommsNumber(cn.Type);
                            }
                            // When the deleted number was the chosen send method, that choice
                            // falls back to print and post.
                            if(cn.CommsID==_preferredCommID) {
                                _preferredCommID=COMMS_ID_PRINT_AND_POST;
                            }
                            ReBuildNumberSection();
                        }
                    });
                    builder.Show ();
                };
                NumbersSection.Add (commItem);
            }

            // The "Add number" cell is always added last, after the listed numbers, and opens the
            // editor with commsId 0 for a new number.
            var addNewItem = new TextCell ("Add number", string.Empty);
            addNewItem.Tapped += delegate {
                var intent = new Intent (this, typeof(PersonEditCommsActivty));
                intent.PutExtra ("commsId", 0);
                StartActivityForResult (intent, COMMS_NEW_UPDATED);
            };
            NumbersSection.Add (addNewItem);
            // Root is still null while BuildTable runs this the first time, and that build sets
            // the adapter itself.
            if (Root != null) {
                Root.NotifyDataSetChanged ();
            }
        }

        /// <summary>
        /// Picks a display name in order of priority: the stored display name, then "surname, first
        /// name" when both are filled, then the company, else an empty string.
        /// </summary>
        string GenerateDisplayNameValue ()
        {
            if (!string.IsNullOrWhiteSpace (_displayName)) {
                return _displayName;
            }
            if (!string.IsNullOrWhiteSpace (_firstName) && !string.IsNullOrWhiteSpace (_surname)) {
                return _surname + ", " + _firstName;
            }
            if (!string.IsNullOrWhiteSpace (_organisation)) {
                return _organisation;
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only active entries, joins them to Roles by RoleID and returns their descriptions
        /// sorted; an entry whose RoleID is missing from Roles is dropped by the join.
        /// </summary>
        string[] GetRoles ()
        {
            var allRoles = App.Data.TalrotoSql.Roles.ToArray ();
            var result = _personRoles.Where(pr=>pr.DateExpired==DateTime.MinValue).Join (allRoles, pr => pr.RoleID, r => r.RoleID, (pr, r) => r).OrderBy(r=>r.RoleDescription).Select (r => r.RoleDescription).ToArray ();
            return result;
        }

        string GetRolesDisplay ()
        {
            var roles = GetRoles ();
            return string.Join (", ", roles);
        }

        /// <summary>
        /// async void runs through the first await; validation alerts and the progress dialog are
        /// shown on the calling thread, and the web call runs on a pool thread.
        /// </summary>
        async void Save ()
        {
            // A blank display name is filled from the other fields before validation, so
            // validateForm fails only when none of them give a name.
            if (string.IsNullOrEmpty (_displayName)) {
                _displayName = GenerateDisplayNameValue ();
            }

            if(!validateForm()) {
                return;
            }

            // An id of 0 finds no row, so a new person gets a fresh Person object; either way
            // every field is overwritten from the edited values.
            Person person = App.Data.TalrotoSql.People.FirstOrDefault (a => a.PersonID == _personID);
            if(person==null) {
                person = new Person();
            }

            person.CurrentPerson = true;
            person.Salutation = _salutation;
            person.Title = _title;
            person.FirstName = _firstName;
            person.MiddleName = _middleName;
            person.Surname = _surname;
            person.Organisation = _organisation;
            person.Comments = _comments;
            person.ABN = _abn;
            person.DisplayName = _displayName;
            person.Email = _email;
            person.emailAlternate = _emailAlternate;
            person.ReceiveStmtFromTalroto =_receiveStmtFromTalroto;
            person.PreferredCommID = _preferredCommID;
            person.eRacingKeyword = _keyword;
            person.gstRegistered = _gstRegistered;
            person.EmailPreference = _emailPreference;
            // A new Address is always built and marked primary with AddressType 0, even when every
            // line is empty.
            var address = new Address ();

            address.Address1 = _address_line1;
            address.Address2 = _address_line2;
            address.Address3 = _address_line3;
            address.Suburb = _address_suburb;
            address.State = _address_state;
            address.PostCode = _address_postcode;
            address.Country = _address_country;
            address.PrimaryAddress = true;

            address.AddressType = 0;
            // The arrays copy the lists as they are now, so edits made after this point are not
            // sent.
            var personPackaged = new PersonPackaged{ Person =person, Address=address, PersonRoles= _personRoles.ToArray(), CommsNumbers = _commsNumbers.ToArray()};


            var progress = new ProgressDialog (this);
            progress.SetMessage ("Saving...");
            progress.SetProgressStyle (ProgressDialogStyle.Spinner);
            progress.Show ();
            // The numbers to delete go alongside the package, and the server's returned package is
            // used for the local commit.
            var saveTask = Task<PersonPackaged>.Run (() => App.Data.WebApi.AddOrUpdatePersonData (App.Data.Config.UserID, App.Data.Config.Password, personPackaged, _commsNumbersToDelete.ToArray(),App.ClientVersion));
            try {
                var result = await saveTask;
                // The inner try separates a failed local commit, where the server already has the
                // change, from a failed web call handled by the outer catch.
                try {
                    // A null result is only logged here; commitResultToLocalDB then reads from it,
                    // so the inner catch reports that case as a local update failure.
                    if(result==null) {
                        Console.WriteLine ("NULL resultpersonpackaged");
                    }
                    commitResultToLocalDB (result);
                    if (this.PersonSaved != null) {
                        this.PersonSaved();
                    }
                    // Finish is only reached on full success; on either failure the activity stays
                    // open with the edits in place so the user can try again.
                    SetResult (Result.Ok);
                    this.Finish ();
                }
                catch (Exception e) {
                    UIUtil.ShowAlert(this,"Person saved, but failed to update local database. Please Reload Data to see changes. " + e.Message );
                }
            }
            catch (Exception e) {
                UIUtil.ShowAlert (this, "Unable to save person! " + e.Message);
            }
            // Runs after both the success path and the caught failures, so the spinner is removed
            // in every case that is handled.
            progress.Dismiss ();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows one alert; for example
        /// "Both Emails" with only the communications email filled passes the earlier checks and
        /// fails the "Email and Accounts Email" check.
        /// </summary>
        bool validateForm() {
            var emailFilled = !string.IsNullOrWhiteSpace(_email);
            var emailAlternateFilled = !string.IsNullOrWhiteSpace(_emailAlternate);
            if(string.IsNullOrEmpty(_displayName)) {
                UIUtil.ShowAlert (this, "Display name cannot be empty.");
                return false;
            }

            if (emailFilled && !isValidEmail (_email)) {
                UIUtil.ShowAlert (this, "Communications email is not valid.");
                return false;
            }
            if (emailAlternateFilled && !isValidEmail (_emailAlternate)) {
                UIUtil.ShowAlert (this, "Accounts email is not valid.");
                return false;
            }
            if (_preferredCommID == COMMS_ID_EMAIL && !emailFilled) {
                UIUtil.ShowAlert (this, "Communications send method is email, but no communications email provided.");
                return false;
            }
            // "Email" for statements needs at least one of the two addresses; "Both Emails" is
            // checked next and needs both.
            if (_receiveStmtFromTalroto && !_emailPreference && !emailFilled && !emailAlternateFilled) {
                UIUtil.ShowAlert (this, "Email or Accounts Email must be filled for chosen statement send method.");
                return false;
            }
            if(_receiveStmtFromTalroto && _emailPreference && (!emailFilled || !emailAlternateFilled)) {
                UIUtil.ShowAlert (this, "Email and Accounts Email must be filled for chosen statement send method.");
                return false;
            }
            // A positive preferred id must refer to a listed number of type "Fax"; SingleOrDefault
            // throws if two listed numbers share that CommsID.
            if(_preferredCommID != COMMS_ID_EMAIL && _preferredCommID != COMMS_ID_PRINT_AND_POST) {
                var prefComm = _commsNumbers.SingleOrDefault(cm=> cm.CommsID==_preferredCommID);
                if(prefComm != null && prefComm.Type!="Fax") {
                    UIUtil.ShowAlert(this,"Invalid communications send method (deleted/not fax)");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The MailAddress constructor throws on a badly formed address, which the catch turns into
        /// false; a successful construction always returns true.
        /// </summary>
        bool isValidEmail(string email){
            try {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr != null;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The last OrderBy sets the final order, so the number of this type with the lowest
        /// CommsID is marked, a number added in this session (CommsID 0) ahead of saved ones.
        /// </summary>
        private void DecideDefaultPreferredCommsNumber(string type) {
            var newPreferred = _commsNumbers.Where (cm => cm.Type == type).OrderByDescending(cm=> cm.CommsID>0? cm.CommsID: 0).OrderBy(cm=> cm.CommsID).FirstOrDefault();
            if(newPreferred!=null) {
                newPreferred.Preferred=true;
            }
        }

        /// <summary>
        /// Looks up _preferredCommID among the print-and-post and email choices and the fax
        /// numbers, and returns that choice's display text, or an empty string when none match.
        /// </summary>
        string GetActiveCommsMethodDisplay() {
            foreach (var comms in GetPreferedCommsValues()) {
                if(comms.CommsID== _preferredCommID) {
                    return GetCommsDisplay(comms);
                }
            }
            return string.Empty;
        }

        private CommsNumber[] GetPreferedCommsValues(){
            var commsValues = new List<CommsNumber>(){
                new CommsNumber(){CommsID = COMMS_ID_PRINT_AND_POST, Description="Print and Post"},
                new CommsNumber(){CommsID = COMMS_ID_EMAIL, Description="Email"}
            };
            var faxNumbers = _commsNumbers.Where (cn => cn.Type == "Fax").ToArray ();
            commsValues.AddRange (faxNumbers);
            return commsValues.ToArray();
        }

        /// <summary>
        /// Example: Description "Office" and TheNumber "123" give "Office - 123"; a blank number
        /// leaves just the description.
        /// </summary>
        string GetCommsDisplay (CommsNumber commsNumber)
        {
            string display=commsNumber.Description;
            if (!string.IsNullOrWhiteSpace (commsNumber.TheNumber)) {
                display+=" - " + commsNumber.TheNumber;
            }
            return display;
        }

        /// <summary>
        /// Each group of local rows for this person is replaced in full by the server's copy:
        /// delete the existing rows, then insert the returned ones, so the local ids match the
        /// server.
        /// </summary>
        void commitResultToLocalDB (PersonPackaged personPackaged)
        {
            var newPerson = personPackaged.Person;
            var address = personPackaged.Address;
            var comms = personPackaged.CommsNumbers;
            var personRoles = personPackaged.PersonRoles;

            var existingPerson = App.Data.TalrotoSql.People.SingleOrDefault (p => p.PersonID == newPerson.PersonID);
            if (existingPerson != null) {
                App.Data.TalrotoSql.People.Delete (existingPerson);
            }
            // The person row is looked up and inserted by the PersonID the server returned, which
            // for a new person is the id assigned on save.
            App.Data.TalrotoSql.People.Insert (newPerson);

            var existingAddress = App.Data.TalrotoSql.Addresses.SingleOrDefault (a => a.PersonID == newPerson.PersonID && a.PrimaryAddress);
            if (existingAddress != null) {
                App.Data.TalrotoSql.Addresses.Delete (existingAddress);
            }
            App.Data.TalrotoSql.Addresses.Insert (address);

            // Every PersonRole row for the person is deleted, including expired ones, and the
            // returned set is inserted in their place.
            App.Data.TalrotoSql.Execute ("DELETE FROM PersonRole WHERE personID = ?", newPerson.PersonID);
            foreach (var pr in personRoles) {
                App.Data.TalrotoSql.PersonRoles.Insert (pr);
            }


            // All stored numbers for the person are deleted first, so numbers removed on this
            // screen are also gone locally.
            foreach (var cn in App.Data.TalrotoSql.CommsNumbers.Where(cm=> cm.PersonID==newPerson.PersonID)) {
                App.Data.TalrotoSql.CommsNumbers.Delete (cn);
            }
            foreach (var cn in comms) {
                App.Data.TalrotoSql.CommsNumbers.Insert (cn);
            }
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            this.MenuInflater.Inflate (Resource.Menu.PersonEdit, menu);
            return true;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // The save button starts Save and reports the item as handled; other items go to the
            // base class.
            if (item.ItemId == Resource.Id.personEditSaveMenuButton) {
                Save ();
                return true;
            }
            return base.OnMenuItemSelected (featureId ,item);

        }

        protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult (requestCode, resultCode, data);
            // Only a result of Ok is handled, and data is then read without a null check, so the
            // editor must return its extras on Ok.
            if (resultCode == Result.Ok) {
                var description = data.GetStringExtra ("description");
                var type = data.GetStringExtra("type");
                var number = data.GetStringExtra("number");
                var preferred= data.GetBooleanExtra("preferred",false);

                if (requestCode == COMMS_NEW_UPDATED) {
                    var commsNumber = new CommsNumber();
                    commsNumber.Description=description;
                    commsNumber.Type=type;
                    commsNumber.TheNumber=number;
                    commsNumber.Preferred=preferred;
                    // A new preferred number clears the flag on every listed number, whatever its
                    // type.
                    if(commsNumber.Preferred) {
                        _commsNumbers.ForEach(t=> t.Preferred=false);
                    }
                    _commsNumbers.Add(commsNumber);
                    ReBuildNumberSection();
                } else if (requestCode == COMMS_EXISTING_UPDATED) {
                    // The returned commsId is only checked for being present; the number to update
                    // is found by reference below.
                    int commId=data.GetIntExtra("commsId",-1);
                    if(commId==-1) {
                        throw new InvalidOperationException("No comm id passed back");
                    }
                    // The tapped number itself is updated, as numbers added in this session all
                    // have CommsID 0.
                    var commsNumberExisting=_commsNumbers.Where(cm=> cm==_editedCommsNumber).FirstOrDefault();
                    if(commsNumberExisting==null) {
                        throw new InvalidOperationException("No comm for commid "+commId);
                    }
                    commsNumberExisting.Description=description;
                    commsNumberExisting.Type=type;
                    commsNumberExisting.TheNumber=number;
                    commsNumberExisting.Preferred=preferred;
                    // Only numbers with a different CommsID are cleared, so other numbers sharing
                    // the edited number's CommsID keep their flag.
                    if(commsNumberExisting.Preferred) {
                        _commsNumbers.Where(cm=> cm.CommsID!=commsNumberExisting.CommsID).ToList().ForEach(cm=> cm.Preferred=false);
                    }
                    ReBuildNumberSection();
                }
            }
        }
    }
}
