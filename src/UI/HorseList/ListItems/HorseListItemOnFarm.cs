/*
 * Builds the on-farm list entry for a horse: the name, then a type/status line, a colour-sex or
 * age line, the paddock name and the reformatted far-side brand. Foals, weanlings and yearlings
 * get a birth date and sentence-case colour and sex; other horses get the stud category in
 * parentheses and the age-colour-sex text. For brood mares both lines are replaced by
 * GetBreedingStatus, which reduces this season's and last season's service records and the booked
 * stallion to status strings. The constructor sets the static broodMare flag before that call and
 * GetBreedingStatus reads it, so between constructions the flag holds the type of the item built
 * last.
 */
using System;

using Talroto;

namespace AldeTro.UI.HorseList.ListItems
{
    /// <summary>
    /// Horse from our farm.
    /// </summary>
    public class HorseListItemOnFarm : HorseListItemTemplate, IHavePaddock, IHaveStudCategory, IHaveStallionBooking
    {
        /// <summary>Gets a <see cref="Paddock"/> object for this item.</summary>
        public Paddock Paddock { get; }

        /// <summary>Gets a <see cref="Horse"/> Stallion object for this item.</summary>
        public Horse Stallion { get; }
        /// <summary>Gets a <see cref="StudCategory"/> object for this item.</summary>
        public StudCategory StudCategory { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="horse">Horse</param>
        /// <param name="paddock">Horse Paddock Status</param>
        /// <param name="studCategory">Horse Stud Category</param>
        /// <param name="serviceDetailsThisSeason">Horse ServiceDetails for this season</param>
        /// <param name="serviceDetailsLastSeason">Horse ServiceDetails for last season</param>
        /// <param name="stallionBookedForThisSeason">Stallion booked for this season</param>
        /// <param name="season">Current season</param>
        public HorseListItemOnFarm(
            Horse horse,
            Paddock paddock,
            StudCategory studCategory,
            ServiceDetail serviceDetailsThisSeason,
            ServiceDetail serviceDetailsLastSeason,
            Horse stallionBookedForThisSeason,
            int season
        ) : base(horse)
        {
            this.Paddock = paddock;
			// Stallion is the stallion booked for this season, not the horse's sire.
			this.Stallion = stallionBookedForThisSeason;
            this.StudCategory = studCategory;

            var stringComparison = System.StringComparison.InvariantCultureIgnoreCase;
			// This writes to a static property, so every instance and every later
			// GetBreedingStatus call sees the type of the horse built last; "Brood Mare" and
			// "Broodmare" both count, ignoring case.
			HorseListItemOnFarm.broodMare = string.Equals(this.Entity.TypeOfHorse, "Brood Mare", stringComparison) || string.Equals(this.Entity.TypeOfHorse, "Broodmare", stringComparison);

			bool isYearlyOrYounger = string.Equals(this.Entity.TypeOfHorse, "Foal", stringComparison)
                   || string.Equals(this.Entity.TypeOfHorse, "Weanling", stringComparison)
                   || string.Equals(this.Entity.TypeOfHorse, "Yearling", stringComparison);

			// A null type becomes empty, so the separators below are added only when there is text
			// before them.
			var secondaryText1 = this.Entity.TypeOfHorse ?? string.Empty;
            if (isYearlyOrYounger)
            {
                // DateTime.MinValue marks an unknown birth date; in that case the line is just the
                // type, such as "Yearling".
                if (this.Entity.DOB != DateTime.MinValue)
                {
                    if (!string.IsNullOrEmpty(secondaryText1))
                        secondaryText1 += " - ";
                    secondaryText1 += $"born {this.Entity.DOB.ToShortDateString()}";
                }
            }
            else
            {
                // For older horses the stud category description is appended in parentheses after
                // a space, or stands alone in parentheses when the type is empty.
                var statusDescription = studCategory?.Description ?? string.Empty;
                if (!string.IsNullOrEmpty(statusDescription))
                {
                    if (!string.IsNullOrEmpty(secondaryText1))
                        secondaryText1 += " ";
                    secondaryText1 += $"({statusDescription})";
                }
            }

            #region secondaryText2 needs action regardless of horse type, brood mare, error check ...
            var secondaryText2 = string.Empty;
            if (isYearlyOrYounger)
            {
                string colour = (this.Entity.Colour ?? string.Empty).Trim();
                string sex = (this.Entity.Sex ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(colour))
                    secondaryText2 = colour;
                if (!string.IsNullOrEmpty(sex))
                {
                    if (!string.IsNullOrEmpty(secondaryText2))
                        secondaryText2 += " ";
                    secondaryText2 += sex;
                }
				// Sentence case: the first character is upper-cased and the rest lower-cased, so
				// "BAY" and "FILLY" become "Bay filly".
				var ca = secondaryText2.ToCharArray();
				for (var i = 0; i < ca.Length; ++i)
				{
					if (i == 0)
						ca[i] = Char.ToUpper(ca[i]);
					else
						ca[i] = char.ToLowerInvariant(ca[i]);
				}
				secondaryText2 = new string(ca);


			}
            else
            {
                secondaryText2 = this.Entity.GetAgeColourSex();
            }
            #endregion


            #region Calculate status based on services (carried out) and scans
            if (HorseListItemOnFarm.broodMare)
            {

                // When called from the constructor the flag is true here, so status1 is never
                // empty (the dry-mare fallback guarantees it) and status2 is never empty either;
                // the two strings then replace both lines. The length checks cover other callers,
                // where a single string replaces only the first line.
                var breedingStatus = GetBreedingStatus(this.Entity, serviceDetailsThisSeason, serviceDetailsLastSeason, stallionBookedForThisSeason, season);
                if (breedingStatus.Length > 0)
                    secondaryText1 = breedingStatus[0];
                if (breedingStatus.Length > 1)
                    secondaryText2 = breedingStatus[1];
            }
            #endregion


            #region Get paddock name if paddock is not null
            var paddockName = string.Empty;
            if (paddock != null)
            {
                paddockName = paddock.PaddockName;
            }
			#endregion


			#region Face side brand
			string faceSideBrand = string.Empty;
            // Same brand format as the other items: lowercased, "over" mapped to "/", spaces
            // removed.
            if (!string.IsNullOrEmpty(this.Entity.FarSideBrands))
                faceSideBrand = this.Entity.FarSideBrands.ToLowerInvariant().Replace("over", "/").Replace(" ", string.Empty);

			this.PrimaryText = horse.Name ?? string.Empty;
            this.SecondaryText = JoinNonEmpty(secondaryText1, secondaryText2, paddockName, faceSideBrand);
            #endregion
        }

        #region breeding status
        /// <summary>
        /// BroodMare
        /// </summary>
        public static bool broodMare { get; set; }

        /// <summary>
        /// Returns up to two lines in order: status1 about last season's outcome (foaled, in foal,
        /// slipped, missed or dry) and status2 about this season's booking, service and scans, with
        /// an optional "Booked by" line appended to status2. Empty strings are dropped, so the
        /// array holds 0, 1 or 2 items. currentSeason appears only as currentSeason - 1 in
        /// last-season wording. The result also depends on the static broodMare flag,
        /// App.Data.Config.ServiceProviderID and today's date.
        /// </summary>
        public static String[] GetBreedingStatus(
            Horse mare,
            ServiceDetail serviceDetailsThisSeason,
            ServiceDetail serviceDetailsLastSeason,
            Horse stallionBookedForThisSeason,
            int currentSeason,
            Person bookedBy = null
        )
        {
            StringComparison stringComparison = System.StringComparison.InvariantCultureIgnoreCase;
            String status1 = String.Empty;
            String status2 = String.Empty;
            String status3 = String.Empty;

            String namedStallion = String.Empty;
            String sire = String.Empty;
            // DateTime.MinValue marks "no date" in every date here; lsd is this season's service
            // date, and warned5months receives last season's service date.
            DateTime lsd = DateTime.MinValue;
            DateTime foalDate = DateTime.MinValue;
            DateTime dueToFoal = DateTime.MinValue;
            DateTime warned5months = DateTime.MinValue;
            DateTime dayOfServe = DateTime.MinValue;

            int gestation = 0;
            int gestation2 = 0;

            String result = string.Empty;
            String filter = string.Empty;

            if (stallionBookedForThisSeason != null)
            {
                namedStallion = stallionBookedForThisSeason.Name;
            }

            // This season's record supplies the service date, the due date and the result. A
            // record whose ServiceDate is DateTime.MinValue counts as no service, because the next
            // test looks at lsd rather than at the record.
            if (serviceDetailsThisSeason != null)
            {
                var serviceDetail = serviceDetailsThisSeason;

                lsd = serviceDetail.ServiceDate;
                dueToFoal = serviceDetail.DueDate;
                result = serviceDetail.Result;
            }

            // Not served this season: last season's record supplies the due date, sire, service
            // date, foal date and result, so later tests on result and dueToFoal describe last
            // season.
            if (lsd == DateTime.MinValue)//No service detail record exists for current season
            {
                if (serviceDetailsLastSeason != null)
                {
                    var serviceDetail = serviceDetailsLastSeason;

                    dueToFoal = serviceDetail.DueDate;
                    sire = serviceDetail.StallionName;
                    warned5months = serviceDetail.ServiceDate;
                    foalDate = serviceDetail.FoalDate;
                    result = serviceDetail.Result;
                    filter = serviceDetail.Result;
                }
            }
            else //A service detail record DOES exist for the current season
            {
                // Served this season: last season adds only its sire, its foal date and its result
                // as filter, and only when it has a foal date; result and due date stay this
                // season's.
                if (serviceDetailsLastSeason != null)//Is there a record from last season to report foaling date for
                {
                    //Need the latest foal date!
                    if (serviceDetailsLastSeason.FoalDate != DateTime.MinValue)
                    {
                        var serviceDetail = serviceDetailsLastSeason;

                        sire = serviceDetail.StallionName;
                        foalDate = serviceDetail.FoalDate;
                        filter = serviceDetail.Result;
                    }
                }
            }

            // A slipped result clears the due date, so later branches do not treat the mare as in
            // foal; a service date this season is kept for the slipped line of status2.
            if (result.Equals("Slipped", stringComparison))
            {
                dueToFoal = DateTime.MinValue;
            }

            // Day counts: gestation2 runs from this season's service and gestation from last
            // season's foaling, so a foaling 30 days before today gives 30.
            if (lsd != DateTime.MinValue)
            {
                gestation2 = (int)(System.DateTime.Today.Subtract(lsd.Date).TotalDays);
            }
            if (foalDate != DateTime.MinValue)
            {
                gestation = (int)(System.DateTime.Today.Subtract(foalDate.Date).TotalDays);
            }


            // With a service but no booking, the served stallion stands in as the booking, taken
            // from this season's record first, then last season's. With neither a booking nor a
            // service, namedStallion stays empty and status2 becomes the no-booking text.
            if ((lsd != DateTime.MinValue) && (string.IsNullOrEmpty(namedStallion)))
            {
                if (serviceDetailsThisSeason != null)
                {
                    if (!string.IsNullOrEmpty(serviceDetailsThisSeason.StallionName))
                    {
                        namedStallion = serviceDetailsThisSeason.StallionName;
                    }
                }
                if (string.IsNullOrEmpty(namedStallion))
                {
                    if (serviceDetailsLastSeason != null)
                    {
                        if (!string.IsNullOrEmpty(serviceDetailsLastSeason.StallionName))
                        {
                            namedStallion = serviceDetailsLastSeason.StallionName;
                        }
                    }
                }
            }
            #region Mind bending stuff!!

            // status1 takes the first match in this order: a foal date, then in foal from last
            // season, then slipped or missed last season, then the dry-mare fallback when the
            // static flag is set.
            if (foalDate != DateTime.MinValue)
            {
                // A last-season result becomes part of the sentence, so result X gives "Foaled a X
                // on <date>"; without a result it reads "Foaled on <date>".
                if (!string.IsNullOrEmpty(filter))
                {
                    filter = " a " + filter + " on ";
                }
                else
                {
                    filter = " on ";
                }
                // The day count is shown only under 100 days: 45 days gives "(45 days ago)", while
                // 100 or more omits it.
                if (gestation < 100)
                {
                    status1 = "Foaled" + filter + foalDate.ToShortDateString() + " (" + gestation.ToString() + " days ago) - the sire was " + sire;
                }
                else
                {
                    status1 = "Foaled" + filter + foalDate.ToShortDateString() + " - the sire was " + sire;
                }
            }
            else if ((lsd == DateTime.MinValue) && (dueToFoal != DateTime.MinValue))
            {
                // For the two service provider IDs tested here, the line gives the days since last
                // season's service as "Pos N days" on a new line, plus a fixed dd/MM/yyyy due
                // date. Other providers get culture short dates and the service date shown as lsd.
                // For example, a service 200 days before today gives "Pos 200 days".
                if ((App.Data.Config.ServiceProviderID == 936) || (App.Data.Config.ServiceProviderID == 77772))
                {
                    var statusVal = DateTime.Today.Subtract(warned5months).Days.ToString();
                    status1 = "In foal to " + sire + "\nPos " + statusVal + " days, due to foal " + dueToFoal.ToString("dd/MM/yyyy");
                }
                else
                {
                    status1 = "In foal to " + sire + ", due to foal " + dueToFoal.ToShortDateString() + " (lsd was " + warned5months.ToShortDateString() + ")";
                }
            }
            else if ((lsd == DateTime.MinValue) && (result.Equals("Slipped", stringComparison)))
            {
                // Reached only when there is no service this season, so result is last season's
                // and the season shown is the one before currentSeason.
                status1 = "Slipped to " + sire + " in " + (currentSeason - 1).ToString();
            }
            else if ((lsd == DateTime.MinValue) && (result.Equals("Missed", stringComparison)))
            {
                status1 = "Missed to " + sire + " in " + (currentSeason - 1).ToString();
            }
            else if (broodMare)
            {
                // Depends on the static flag rather than the mare argument; from the constructor
                // the flag is true, so a mare matching no earlier case shows "Dry mare".
                status1 = "Dry mare in " + (currentSeason - 1).ToString();
            }

            if (!string.IsNullOrEmpty(namedStallion))
            {
                // Here lsd is set, so result is this season's and the mare slipped after this
                // season's service. The provider-specific form counts days from warned5months,
                // while the other form shows lsd.
                if (result.Equals("Slipped", stringComparison) && (lsd != DateTime.MinValue))
                {
                    if (App.Data.Config.ServiceProviderID == 936 || App.Data.Config.ServiceProviderID == 77772)
                    {
                        var val = DateTime.Today.Subtract(warned5months).Days.ToString();
                        status2 = "Slipped to " + namedStallion + "\nPos " + val + " days";
                    }
                    else
                    {
                        status2 = "Slipped to " + namedStallion + " - LSD was " + lsd.ToShortDateString();
                    }
                }
                else if (lsd != DateTime.MinValue)
                {
                    // This season's record is read again for stallion, service date and the four
                    // scan dates and results; stallion is the one served and may differ from
                    // namedStallion, the booking.
                    String stallion = string.Empty;
                    DateTime lsd2 = DateTime.MinValue;
                    DateTime scan14= DateTime.MinValue;
                    DateTime scan28 = DateTime.MinValue;
                    DateTime scan50 = DateTime.MinValue;
                    DateTime scan90 = DateTime.MinValue;

                    bool scanned14Mare = false;
                    bool scanned28Mare = false;
                    bool scanned45Mare = false;
                    bool scanned60Mare = false;

                    if (serviceDetailsThisSeason != null)
                    {
                        var serviceDetail = serviceDetailsThisSeason;

                        stallion = serviceDetail.StallionName;
                        lsd = serviceDetail.ServiceDate;
                        scan14 = serviceDetail.EarlyScanDate;
                        scan28 = serviceDetail.MidScanDate;
                        scan50 = serviceDetail.Day45ScanDate;
                        scan90 = serviceDetail.Day60ScanDate;

                        scanned14Mare = serviceDetail.EarlyScanResult;
                        scanned28Mare = serviceDetail.MidScanResult;
                        scanned45Mare = serviceDetail.Day45ScanResult;
                        scanned60Mare = serviceDetail.Day60ScanResult;
                    }

                    if (lsd != DateTime.MinValue)
                    {
                        gestation2 = (System.DateTime.Today.Subtract(lsd.Date).Days);
                    }

                    // Util.Translator.Served supplies the verb, giving a line such as "Last
                    // <Served> by S on <date> (12 days ago)".
                    status2 = "Last " + Util.Translator.Served + " by " + stallion + " on " + lsd.ToShortDateString() + " (" + gestation2.ToString() + " days ago)";

                    // Only one suffix applies: a due date wins, then Flushed, Missed or Barren,
                    // and only otherwise the scan summary.
                    if (dueToFoal != DateTime.MinValue)
                    {
                        status2 = status2 + " - foal due on " + dueToFoal.ToShortDateString();
                    }
                    else if (result.Equals("Flushed", stringComparison))
                    {
                        status2 = status2 + " - **  SINCE FLUSHED **";
                    }
                    else if (result.Equals("Missed", stringComparison))
                    {
                        status2 = "** Missed ** " + status2;
                        // Does the result show that a mare was then booked to another stallion ??
                        if (!string.Equals(namedStallion, stallion, stringComparison))
                        {
                            // The stallion names are compared ignoring case, and the booking text
                            // goes after the missed line.
                            status2 = status2 + " ** Mare now booked to " + namedStallion + " **";
                        }
                    }
                    else if (result.Equals("Barren", stringComparison))
                    {
                        status2 = "** Barren ** " + status2;
                    }
                    else
                    {
                        String additionalScanInfo = string.Empty;

                        // Any dated scan with a false result makes the summary "scanned negative",
                        // even when other dated scans were positive. "scanned positive" needs no
                        // dated negative and at least one dated positive. Undated scans are
                        // ignored.
                        if ((!scanned14Mare && scan14 != DateTime.MinValue) ||
                            (!scanned28Mare && scan28 != DateTime.MinValue) ||
                            (!scanned45Mare && scan50 != DateTime.MinValue) ||
                            (!scanned60Mare && scan90 != DateTime.MinValue))
                        {
                            additionalScanInfo = "scanned negative";
                        }
                        else if ((scanned14Mare && scan14 != DateTime.MinValue) ||
                            (scanned28Mare && scan28 != DateTime.MinValue) ||
                            (scanned45Mare && scan50 != DateTime.MinValue) ||
                            (scanned60Mare && scan90 != DateTime.MinValue))
                        {
                            additionalScanInfo = "scanned positive";
                        }

                        // The date shown comes from the latest dated stage, checked as Day60, then
                        // Day45, then mid, then early, regardless of which scan set the wording;
                        // with early and mid both dated, the mid date is shown.
                        DateTime dateOfLastScan = DateTime.MinValue;
                        if (scan90 != DateTime.MinValue)
                        {
                            dateOfLastScan = scan90;
                        }
                        else if (scan50 != DateTime.MinValue)
                        {
                            dateOfLastScan = scan50;
                        }
                        else if (scan28 != DateTime.MinValue)
                        {
                            dateOfLastScan = scan28;
                        }
                        else if (scan14 != DateTime.MinValue)
                        {
                            dateOfLastScan = scan14;
                        }

                        if (dateOfLastScan != DateTime.MinValue)
                        {
                            additionalScanInfo = additionalScanInfo + " on " + dateOfLastScan.ToShortDateString() + " (" + DateTime.Today.Subtract(dateOfLastScan.Date).Days.ToString() + " days ago)";
                        }

                        if (!string.IsNullOrEmpty(additionalScanInfo))
                        {
                            status2 = status2 + " - " + additionalScanInfo;
                        }
                    }
                }
                else
                {
                    // Booked but not served this season; the verb is lowercased inside "(not yet
                    // ...)".
                    status2 = "Booked to " + namedStallion + " (not yet " + Util.Translator.Served.ToLower() + ")";
                }
            }
            else
            {
                status2 = "No booking for the current season";
            }
            #endregion
            // The constructor never passes bookedBy, so this line appears only for other callers.
            if (bookedBy != null)
            {
                status2 = status2 + "\nBooked by " + bookedBy.DisplayName;
            }

            // The order is fixed: status1 then status2, with empty ones omitted.
            if (!string.IsNullOrEmpty(status1) && !string.IsNullOrEmpty(status2))
                return new string[] { status1, status2 };
            else if (!String.IsNullOrEmpty(status1))
                return new string[] { status1 };
            else if (!String.IsNullOrEmpty(status2))
                return new string[] { status2 };
            else
                return new string[0];
        }
        #endregion

    }
}
