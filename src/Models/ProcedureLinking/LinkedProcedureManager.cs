using AldeTro.Composites;
using AldeTro.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AldeTro.Models.ProcedureLinking
{
    public class LinkedProcedureManager
    {
        private IList<LinkedProcedureTemplate> Templates = new List<LinkedProcedureTemplate>();
        private readonly LinkedProcedureTemplateFactory TemplateFactory = new LinkedProcedureTemplateFactory();
        private Dictionary<int, HorseStub> Horses = new Dictionary<int, HorseStub>();
        private Dictionary<int, ProcedureHistory> ProcedureHistories = new Dictionary<int, ProcedureHistory>();
        private Dictionary<int, ProcedurePending> ProcedurePendings = new Dictionary<int, ProcedurePending>();
        private Dictionary<int, string> ProviderNames = new Dictionary<int, string>();
        public readonly BindingList<LinkedProcedureInstance> LinkedProcedures = new BindingList<LinkedProcedureInstance>();
        public DateTime ProcedureDate = DateTime.Today;
        public bool HasAnyLinks { get; set; }

        public LinkedProcedureManager(int providerID = 0)
        {
            IntervalTypes = App.Data.TalrotoSql.ProcedureLinkIntervals
                .Select(pl => new IntervalType { Days = pl.Days, ID = pl.ProcedureLinkIntervalId, Months = pl.Months, Name = pl.Name });
            TemplateFactory = new LinkedProcedureTemplateFactory(IntervalTypes);
            LoadProviderNames();

            // Enrich all the LinkedProcedureInstance objects with the provider names
            LinkedProcedures.ListChanged += (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.ItemAdded)
                {
                    if (ProviderNames != null)
                    {
                        var bindingList = s as BindingList<LinkedProcedureInstance>;
                        var lpIntance = bindingList[e.NewIndex];
                        if (lpIntance != null && string.IsNullOrEmpty(lpIntance.ProviderName))
                        {
                            // Fills ProviderName on each new instance if it is blank. An unknown
                            // provider ID is given an empty string rather than throwing.
                            lpIntance.ProviderName = ProviderNames.ContainsKey(lpIntance.ProviderID) ? ProviderNames[lpIntance.ProviderID] : string.Empty;
                        }
                    }
                }
            };

            // A provider ID of 0 means the current business.
            ProviderID = providerID == 0 ? App.Settings.BusinessID : providerID;
        }

        public class HorseStub
        {
            public HorseStub(Horse horse)
            {
                ID = horse.HorseID;
                Name = horse.Name;
                TypeOfHorse = horse.TypeOfHorse;
            }

            public HorseStub() { }

            public int ID { get; set; }

            public string Name { get; set; }

            public string TypeOfHorse { get; set; }

            public int LinkedHorse { get; set; }

            public bool IsProvisional { get; set; }

            public bool IsBroodMare => string.Equals(TypeOfHorse, "Broodmare", StringComparison.OrdinalIgnoreCase);

            public bool IsFoal => string.Equals(TypeOfHorse, "Foal", StringComparison.OrdinalIgnoreCase);
        }        

        public IEnumerable<HorseStub> GetHorses() => Horses.Values.AsEnumerable();

        public void SetProcedure(int procedureID)
        {
            var procedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == procedureID);
            // If the procedure lookup fails, procedure is null and it is not treated as Mare Foaled.
            // Templates are reloaded and reapplied only when the procedure has changed, so calling
            // this again with the same ID keeps the existing instances.
            if (procedure == null || ProcedureID != procedure.ProcedureID)
            {
                LinkedProcedures.Clear(); // something changed so clear out any LPs because they no longer apply

                Procedure = procedure;
                IsMareFoaledProcedure = string.Equals(procedure?.InternalProcedureDescription, "Mare Foaled", 
                    StringComparison.OrdinalIgnoreCase);

                if (IsMareFoaledProcedure)
                {
                    AddProvisionalFoals();
                }
                else
                {
                    RemoveProvisionalFoals();
                }
                LoadLinkedProcedureTemplates();
                ApplyTemplatesToHorses();
            }
        }

        public event CreateLinkedProcedureProgressDelegate CreateLinkedProcedureProgress;
        public delegate void CreateLinkedProcedureProgressDelegate(int progressPercentage);

        private void ApplyTemplatesToHorses()
        {
            foreach (var horseStub in Horses.Values)
            {
                AddProcedures(horseStub);
            }
        }

        private void LoadLinkedProcedureTemplates()
        {
            Templates.Clear();
            if (Procedure != null)
            {
                var procList = GetProcedureLinks(Procedure.ProcedureID, ProviderID).ToList();
                Templates = TemplateFactory.CreateFrom(procList, ProcedureDate).ToList();
                // HasAnyLinks covers every link found for the procedure, even when no template
                // applies to the horses that are currently chosen.
                HasAnyLinks = procList.Any(); // the Procedure has any linked procedures at all
            }
        }

        private bool IsMareFoaledProcedure { get; set; }

        private void AddProvisionalFoals()
        {
            Horses.Values.Where(h => h.IsBroodMare && h.LinkedHorse == 0).ToList()
                .ForEach(bm =>
                {
                    var foal = CreateProvisionalFoal(bm.ID);
                    // Each provisional foal has a temporary negative ID from its mare until it is
                    // saved, so foals of different broodmares do not collide.
                    if (!Horses.ContainsKey(foal.ID)) // it may already exist if the PF is being edited
                    {                        
                        Horses.Add(foal.ID, foal);

                        foal.LinkedHorse = bm.ID;
                        bm.LinkedHorse = foal.ID;
                    }
                });
        }

        private void RemoveProvisionalFoals()
        {
            // Unlinks any mare that pointed at a removed foal, so that a later AddProvisionalFoals
            // can give her a new one.
            Horses.Values.Where(h => h.IsFoal && h.IsProvisional)
                .ToList()
                .ForEach(foal =>
                {
                    Horses.Remove(foal.ID);

                    foreach(var horse in Horses.Values)
                    {
                        if (horse.LinkedHorse == foal.ID)
                        {
                            horse.LinkedHorse = 0;
                        }
                    }                    
                });

        }

        public void SetProcedureDate(DateTime value)
        {
            ProcedureDate = value;
            // Both the live instances and the templates are rebased, because each instance holds
            // its own cloned Occurence. Without this, follow-ups added after a date change would
            // still use the old base date.
            foreach (var linkedItem in LinkedProcedures.Select(pl => pl.Occurence)
                .Concat(Templates.Select(t => t.Occurence))
                .Where(o => o != null))
            {
                linkedItem.BaseDate = value;
            }
        }

        // Changes a Provisional Foal into a 'real' horse ID once the foal has been saved
        private void UpdateFoal(HorseStub foal)
        {
            // Lookup any red flagged horses which will be the Provisional horse that has just been saved
            var savedHorse = App.Data.TalrotoSql.Horses.SingleOrDefault(h => !String.IsNullOrEmpty(h.RedFlag) && h.HorseID == foal.LinkedHorse);
            if (savedHorse != null)
            {
                var temporaryFoalId = foal.ID;
                // Remove comes before Add so that a key is never added twice. The mare's back-link
                // is updated as well, so the pair still points at each other after the ID changes.
                Horses.Remove(temporaryFoalId);
                Horses.Add(savedHorse.HorseID, foal);
                foal.ID = savedHorse.HorseID;
                foal.IsProvisional = false;
                Horses[foal.LinkedHorse].LinkedHorse = savedHorse.HorseID;

                foreach (var proc in LinkedProcedures.Where(h => h.HorseID == temporaryFoalId))
                {
                    proc.HorseID = savedHorse.HorseID; // Update the Procedures with the new horse ID/
                    proc.IsProvisional = false;
                }
            }
        }

        public void AddHorse(int horseid, string horseName, string typeOfHorse)
        {
            if (Horses.ContainsKey(horseid))
            {
                // No need to re-add these horses
                return;
            }

            var horse = new HorseStub { ID = horseid, Name = horseName, TypeOfHorse = typeOfHorse };

            Horses.Add(horse.ID, horse);
            AddProcedures(horse);

            // Links the new horse to its mare or foal counterpart in both directions. The
            // counterpart is added with its own procedures only if it is not already present.
            // Either way, both stubs end up pointing at each other.
            var linkedHorse = GetLinkedHorse(horse);
            if (linkedHorse != null)
            {
                // The linked horse may already exist if a horse is added which is linked to another horse already in the list 
                // This could be the case where we add a message and then a foal, or a message and then dam?
                if (!Horses.ContainsKey(linkedHorse.ID))
                {
                    Horses.Add(linkedHorse.ID, linkedHorse);
                    AddProcedures(linkedHorse);
                }

                // Make sure the horses are linked to eachother
                horse.LinkedHorse = linkedHorse.ID;
                linkedHorse.LinkedHorse = horse.ID;
            }
        }

        public HorseStub GetLinkedHorse(HorseStub horse)
        {
            HorseStub linkedHorse = null;

            if (horse.IsBroodMare) // Find the linked foal
            {
                // On a Mare Foaled procedure, the broodmare's counterpart is a new provisional
                // foal named from her last season's service.
                if (IsMareFoaledProcedure)
                {
                    return CreateProvisionalFoal(horse.ID);
                }
                else
                {
                    // Not a mare foaled procedure. This is a foundled procedure so try to get a valid, non provisional
                    // linked horse - which will likely be a foal
                    var savedHorse = App.Data.TalrotoSql.Horses.SingleOrDefault(h => !String.IsNullOrEmpty(h.RedFlag) && h.HorseID == horse.ID);
                    if (savedHorse != null)
                    {
                        linkedHorse = new HorseStub(savedHorse);
                    }
                }
            }
            else if (horse.IsFoal)  // Find the linked mare
            {
                var savedHorse = App.Data.TalrotoSql.Horses.SingleOrDefault(h => !String.IsNullOrEmpty(h.RedFlag) && h.HorseID == horse.ID);
                if (savedHorse != null)
                {
                    linkedHorse = new HorseStub(savedHorse);
                }
            }

            return linkedHorse;
        }       

        public HorseStub CreateProvisionalFoal(int mareID)
        {
            return new HorseStub
            {
                ID = -mareID,     // Unique per mare; will be updated when record is committed
                Name = GenerateFoalName(mareID, ProcedureDate),
                TypeOfHorse = "Foal",
                IsProvisional = true
            };
        }        

        public void ClearHorses()
        {
            Horses.Clear();
           
            LinkedProcedures.Clear();
        }

        public void RemoveHorse(int horseID)
        {
            Horses.Remove(horseID);

            RemoveHorseProcedure(horseID);
        }

        private void RemoveHorseProcedure(int horseid)
        {
            foreach (var lp in this.LinkedProcedures.ToList())
            {
                if (lp.HorseID == horseid)
                {
                    this.LinkedProcedures.Remove(lp);
                }
            }
        }

        public void AddProcedures(HorseStub horse)
        {
            foreach (var template in Templates)
            {
                AddProcedures(horse, template);
            }
        }

        private bool IsTemplateApplicable(LinkedProcedureTemplate template, HorseStub horse)
        {
            // A template with an empty HorseType applies to every horse. Otherwise the horse type
            // must match, ignoring case.
            if (string.IsNullOrEmpty(template.HorseType)) // The template applies to any horse (including foals)
            {
                return true;
            }
            return template.HorseType.Equals(horse.TypeOfHorse, StringComparison.OrdinalIgnoreCase); // The template applies to a specific horse type
        }

        private void AddProcedures(HorseStub horse, LinkedProcedureTemplate template)
        {
            if (IsTemplateApplicable(template, horse))
            {
                var lp = new LinkedProcedureInstance
                {
                    Comments = template.Comments,
                    Include = true,
                    IsProvisional = horse.IsProvisional,
                    HorseID = horse.ID,
                    HorseName = horse.Name,
                    Occurence = template.Occurence.Clone(),
                    ProcedureID = template.LinkedProcedureID,
                    ProcedureDescription = template.LinkedProcedureDescription,
                    TemplateID = template.ID,
                    TypeOfHorse = horse.TypeOfHorse,
                    ProviderID = template.ProviderID
                };

                LinkedProcedures.Add(lp);
            }
        }

        public async Task CreateLinkedProcedure(bool workItem = false)
        {
            // Provisional foals are swapped for their saved horse IDs before anything else. The
            // filter below skips every instance still marked provisional, so a foal that has not
            // been resolved yet gets no follow-ups in this run.
            Horses.Values.Where(h => h.IsProvisional && h.IsFoal).ToList().ForEach(foal => UpdateFoal(foal));

            // Create any linked procedures that have dates and data and correct state
            var proceduresToCreate = LinkedProcedures.Where(lp => lp.Include && lp.Occurence != null && !lp.IsProvisional && !lp.Created)
                .Select(lp =>
                {
                    var pl = new LinkedProcedureAddItems();
                    pl.ProcedurePending = (!workItem) ? new ProcedurePending
                    {
                        Comments = lp.Comments,
                        HorseID = lp.HorseID,
                        PendingStatus = ProcedurePendingStatus.Scheduled,
                        ProcedureDate = lp.Occurence.ToDate(),
                        ProcedureID = lp.ProcedureID,
                        ProviderID = App.Settings.BusinessID,
                        Qty = 1
                    } : this.GetProceduresPendingWPInstance(lp);

                    pl.ProcedureLinkHistory = new ProcedureLinkHistory
                    {
                        LinkedProcedurePendingID = 0,
                        ProcedureHistoryID = GetProcedureHistoryID(Horses[lp.HorseID]),
                        ProcedurePendingID = GetPendingProcedureID(Horses[lp.HorseID])
                    };

                    return pl;
                }).ToArray();

            if (proceduresToCreate.Length == 0)
            {
                return;
            }

            LinkedProcedureAddItems[] linkedProcedureItems = null;
            // Calling web service to do this rather than directly SQLite
            await Task.Run(() => linkedProcedureItems = App.Data.WebApi.InsertLinkedProcedures(App.Config.UserID, App.Config.Password, proceduresToCreate, App.ClientVersion)).ConfigureAwait(true);

            if (linkedProcedureItems != null)
            {
                // Inserting data into the local sqlite db
                linkedProcedureItems.ToList().ForEach(lp =>
                {
                    App.Data.TalrotoSql.ProceduresPending.Where(procedurePending => !procedurePending.Expired && procedurePending.ProcedureID == this.ProcedureID);
                    
                    // A zero ID in the returned pending means the service did not create that
                    // record, so nothing is copied into the local database for it. The link
                    // history is checked the same way on its own, so either record can be stored
                    // without the other.
                    if (lp.ProcedurePending.ProcedurePendingID != 0)
                    {
                        App.Data.TalrotoSql.ProceduresPending.Insert(lp.ProcedurePending);
                    }
                    if (lp.ProcedureLinkHistory.ProcedureLinkHistoryID != 0)
                    {
                        App.Data.TalrotoSql.ProcedureLinkHistories.Insert(lp.ProcedureLinkHistory);
                    }                    
                });
            }
        }

        private ProcedurePending GetProceduresPendingWPInstance(LinkedProcedureInstance lp)
        {
            var procedurePendingWP = new ProcedurePending
            {
                Comments = lp.Comments,
                HorseID = lp.HorseID,
                PendingStatus = ProcedurePendingStatus.Scheduled,
                ProcedureDate = lp.Occurence.ToDate(),
                ProcedureID = lp.ProcedureID,
                ProviderID = lp.ProviderID,
                Qty = 1
            };

            // Single throws when the instance's procedure ID is missing from the local procedures
            // table.
            var procedure = App.Data.TalrotoSql.Procedures.Single(p => p.ProcedureID == lp.ProcedureID);

            if (procedure.LinkedProcedureID > 0)
            {
                procedurePendingWP.ProcedureID = procedure.LinkedProcedureID.Value;
                procedurePendingWP.LinkedProcedureID = procedure.ProcedureID;

                var linkedProcedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == procedure.LinkedProcedureID.Value);
                if (linkedProcedure != null)
                {
                    // Setting the other properties on the procedurePending
                    procedurePendingWP.DaysFrom = linkedProcedure.FromDays;
                    procedurePendingWP.DaysTo = linkedProcedure.ToDays;
                    // The worksheet message carries today's date as dd/MM/yyyy. It is swapped for
                    // the procedure date, so a procedure recorded for, say, 03/02/2024 shows that
                    // date instead of the day it was entered.
                    var message = linkedProcedure.FormattedWorksheetMessage?.Replace($"{DateTime.Today:dd/MM/yyyy}", $"{this.ProcedureDate:dd/MM/yyyy}");
                    procedurePendingWP.WorksheetMessage = message; // where lprocedure is found
                    
                    if (App.Settings.CopyWorksheetMessageToComments)
                    {
                        procedurePendingWP.Comments = message;
                    }
                }
            }
            return procedurePendingWP;
        }


        // Creating the procedure itself. Work Entries mode
        public async Task<ProcedurePending> CreateProcedures()
        {
            var procedurePending = ProcedurePending.CreateWithAmbientSettings();
            // Uses only the first horse in dictionary order. Throws if no horse has been added, or
            // if Procedure is null.
            procedurePending.HorseID = GetHorses().First().ID;  
            procedurePending.ProcedureID = Procedure.ProcedureID;
            procedurePending.ProcedureDate = ProcedureDate;
            procedurePending.PendingStatus = ProcedurePendingStatus.Completed;
            
            if (Procedure.LinkedProcedureID > 0)
            {
                // If applicable (auto complete is enabled in parameters), this is the   
                // master procedure
                procedurePending.ProcedureID = Procedure.LinkedProcedureID.Value;
                procedurePending.LinkedProcedureID = Procedure.ProcedureID;
                procedurePending.PendingStatus = ProcedurePendingStatus.Completed;

                var linkedProcedure = App.Data.TalrotoSql.Procedures.SingleOrDefault(p => p.ProcedureID == Procedure.LinkedProcedureID.Value);
                if (linkedProcedure != null)
                {
                    // this is the actual procedure to be invoiced, so reassign properties (invoke the WP editor anyway)
                    procedurePending.DaysFrom = linkedProcedure.FromDays;
                    procedurePending.DaysTo = linkedProcedure.ToDays;
                    var message = linkedProcedure.FormattedWorksheetMessage?.Replace($"{DateTime.Today:dd/MM/yyyy}", $"{this.ProcedureDate:dd/MM/yyyy}");
                    procedurePending.WorksheetMessage = message; // where lprocedure is found
                    if (App.Settings.CopyWorksheetMessageToComments)
                    {
                        procedurePending.Comments = message;
                    }

                    // Procedure is replaced by the linked procedure. After this, ProcedureID,
                    // GetProcedureHistoryID and GetPendingProcedureID all refer to the linked
                    // procedure, not the one that was selected.
                    this.Procedure = linkedProcedure;
                }
            }
            else
            {
                procedurePending.ProcedureID = Procedure.ProcedureID;
            }

            if (App.Data.Config.WorkEntryDisableAsyncEntry) // This should not use Async methods 
            {
                return App.Data.ProcedurePendingManager.Insert(procedurePending);
            }
            else
            {
                return await App.Data.ProcedurePendingManager.InsertAsync(procedurePending);
            }
        }

        public Procedure Procedure { get; set; }

        public int ProviderID { get; set; } // The Procedure provider - i.e if the conception loan or other procedure is being processed by FV rather than the service provider

        public int ProcedureID               
        {
            get
            {
                if (Procedure != null)
                {
                    return Procedure.ProcedureID;
                }

                return 0;
            }
        }

        public int? GetProcedureHistoryID(HorseStub horse)
        {
            if (Procedure == null)
            {
                return null;
            }

            // Looks for the horse's own history first, then falls back to its linked mare or foal.
            // This lets a foal's follow-ups attach to the mare's record.
            var phId = ProcedureHistories.Values.FirstOrDefault(ph => ph.HorseID == horse.ID && ph.ProcedureID == Procedure.ProcedureID);
            if (phId != null)
            {
                return phId.ProcedureHistoryID;
            }

            phId = ProcedureHistories.Values.FirstOrDefault(ph => ph.HorseID == horse.LinkedHorse && ph.ProcedureID == Procedure.ProcedureID);
            if (phId != null)
            {
                return phId.ProcedureHistoryID;
            }

            return null;
        }

        public int? GetPendingProcedureID(HorseStub horse)
        {
            if (Procedure == null)
            {
                return null;
            }

            var ppId = ProcedurePendings.Values.FirstOrDefault(ph => ph.HorseID == horse.ID && ph.ProcedureID == Procedure.ProcedureID);
            if (ppId != null)
            {
                return ppId.ProcedurePendingID;
            }

            ppId = ProcedurePendings.Values.FirstOrDefault(pp => pp.HorseID == horse.LinkedHorse && pp.ProcedureID == Procedure.ProcedureID);
            if (ppId != null)
            {
                return ppId.ProcedurePendingID;
            }

            return null;
        }

        public void AddProcedureHistory(ProcedureHistory procedureHistory)
        {
            var procedureHistoryID = procedureHistory.ProcedureHistoryID;
            // Keyed by ID, so adding a record with the same ID replaces the earlier one instead of
            // adding a duplicate.
            if (ProcedureHistories.ContainsKey(procedureHistoryID))
            {
                ProcedureHistories[procedureHistoryID] = procedureHistory;
            }
            else
            {
                ProcedureHistories.Add(procedureHistoryID, procedureHistory);
            }
        }

        public void AddProcedurePending(ProcedurePending procedurePending)
        {
            var procedurePendingID = procedurePending.ProcedurePendingID;
            if (ProcedurePendings.ContainsKey(procedurePendingID))
            {
                ProcedurePendings[procedurePendingID] = procedurePending;
            }
            else
            {
                ProcedurePendings.Add(procedurePendingID, procedurePending);
            }
        }

        // This query is meant to find linked procedure pending records.
        // Given a Python message from Talroto, we are trying to find a procedure
        // which was most recent and also linked to the procedure pending record of this message. 
        // There are two aspects we  are looking for to return one and only one single item:
        // 1. check whether for the supplied procedure pending record we
        // have one single procedure link (LOGIC ON PROCEDURE LINK HISTORY TABLE WITHIN THIS METHOD 
        // FOLLOWING QUERYABLE.ALL() METHOD)
        // 2. It is possible we have more than one procedure link pending records associated 
        // to this message. What we are doing here is to check all linked pending records COUNT(*) 
        // whether it is greater than 1. If it is and the linked records are not yet SYNC'ED with Talroto
        // we return the linked ones, if it is not, we return only the procedure pending for this procedure 
        // link history. (LOGIC AFTER CHECKING THERE ARE MORE THAN ONE LINKED PROCEDURES RECORDS)
        // 
        // Note that the procedure pending param object might come already with a full object set, but in
        // it's record had already been sync'ed, so it should be called again.
        // Also note that in case both objects, the procedure pending for which this query is being performed
        // and the linked procedure pending were already Expired, the result will contain the objects, but with a null
        // Pending (just the linked) 
        // ALSO DO NOT FORGET that this query is not performed inside a transaction.
        // We are aware this might cause inconsistency should these records be updated onsite with the sync 
        // happening in between the queries. Be mindful.
        public static (ProcedurePending procedurePending, List<ProcedurePending> linkedProcedures) GetLinkedProcedurePendings(ProcedurePending procedurePending)
        {
            if (procedurePending == null)
            {
                throw new ArgumentNullException(nameof(procedurePending));
            }

            var pendingId = 0;
            ProcedurePending mainPending = null;
            ProcedureLinkHistory[] links = App.Data.TalrotoSql.ProcedureLinkHistories
                    .Where(procedureLinkHistory => !procedureLinkHistory.Expired &&
                        ((procedureLinkHistory.ProcedurePendingID != null &&
                        procedureLinkHistory.ProcedurePendingID == procedurePending.ProcedurePendingID) ||
                        procedureLinkHistory.LinkedProcedurePendingID == procedurePending.ProcedurePendingID))
                    .ToArray();

            if (links.Length == 0)
            {
                return (procedurePending, new List<ProcedurePending> { procedurePending });
            }

            // When every link points from this record, this record is the main one. When exactly
            // one link points to this record, that link's source is the main one. Any other mix
            // leaves pendingId at 0.
            if (links.All(item => item.ProcedurePendingID == procedurePending.ProcedurePendingID))
            {
                pendingId = procedurePending.ProcedurePendingID;
            }
            else if (links.Length == 1 && links[0].LinkedProcedurePendingID == procedurePending.ProcedurePendingID && links[0].ProcedurePendingID.HasValue)
            {
                pendingId = links[0].ProcedurePendingID.Value;
            }

            if (pendingId <= 0)
            {
                return (null, new List<ProcedurePending> { procedurePending });
            }

            if (!App.Data.TalrotoSql.ProceduresPending.TryFind(pendingId, out mainPending) || mainPending.Expired)
            {
                return (null, new List<ProcedurePending> { procedurePending });
            }

            var linkedPendings = new List<ProcedurePending>();

            foreach (var procedureLink in links)
            {
                // Links whose linked pending is missing or has expired are dropped from the list,
                // but they do not stop the other links from being returned.
                if (!App.Data.TalrotoSql.ProceduresPending.TryFind(procedureLink.LinkedProcedurePendingID, out var linkedPending))
                {
                    continue;
                }

                if (linkedPending.Expired)
                {
                    continue;
                }

                linkedPendings.Add(linkedPending);
            }

            return (mainPending, linkedPendings);
        }

        public string GenerateFoalName(int mareID, DateTime procedureDate)
        {
            var parms = App.Data.TalrotoSql.Parms.First();
            // Example: with Season 2024, the service details for 2023 are searched. A mare whose
            // name contains "NHT", under service provider 468, uses the current season instead.
            var lastSeason = parms.Season - 1; // always use the last completed season to calculte this

            var serviceProviderID = App.Config.ServiceProviderID;
            // Single throws if the mare ID is not present in the Horses table.
            var horse = App.Data.TalrotoSql.Horses.Single(h => h.HorseID == mareID)?.Name ?? "";
            if (horse.Contains("NHT") && App.Config.ServiceProviderID == 468)
            {
                lastSeason += 1;
            }
            // FirstOrDefault can return null. The stallion name read on the next line then throws
            // when the mare has no current service detail for that season.
            var serviceDetail = 
                App.Data.TalrotoSql.ServiceDetails.FirstOrDefault(sd => sd.Season == lastSeason && sd.MareID == mareID && sd.MostRecent && !sd.Expired);
            var name = horse + "/" + serviceDetail.StallionName + " ";
            var year = procedureDate.Year;
            // Two-digit year suffix. 2024 gives "24", 2005 gives "05", and 1998 gives "08".
            if (year < 2000)
            {
                year -= 1990;
            }
            else
            {
                year -= 2000;
            }
            if (year < 10)
            {
                name += "0"; // add leading zero
            }
            name += year.ToString();
            return name;
        }

        private void LoadProviderNames()
        {
            var jq = App.Data.TalrotoSql.People.Join(App.Data.TalrotoSql.Parms.Where(p => !p.Expired),
                person => person.PersonID, parms => parms.PersonID,
                (person, parms) => person);
            foreach (var person in jq)
            {
                // Add throws if two unexpired parameter rows share a PersonID.
                ProviderNames.Add(person.PersonID, person.DisplayName);
            }
        }

        public static IEnumerable<LinkedProcedureItems> GetProcedureLinks(int procedureid = 0, int whoami = 0)
        {
            return App.Data.TalrotoSql.ProcedureLinks.Join(App.Data.TalrotoSql.Procedures,
                pl => pl.ProcedureID, p => p.ProcedureID,
                (pl, p) => new { pl, p })
            .Join(App.Data.TalrotoSql.Procedures.Where(p => p.CurrentProcedure),
                a => a.pl.LinkedProcedureId, lp => lp.ProcedureID,
                (a, lp) => new { a, lp })
            .Where(a =>
            {
                // A procedure ID of 0 matches links from every procedure. When ledger filtering is
                // on, a link is kept only if its linked procedure's default provider is the given
                // one or 0.
                if (procedureid == 0 || a.a.pl.ProcedureID == procedureid)
                {
                    if (!a.a.pl.Expired)
                    {
                        return ((!App.Config.ProcedureLedgerFiltering)) || a.lp.DefaultServiceProviderID == whoami || a.lp.DefaultServiceProviderID == 0;
                    }
                }

                return false;
            })
            .OrderBy(a => a.a.p.Description)
            .ThenBy(a => a.lp.Description)
            .Select(a => new LinkedProcedureItems { ProcedureLinks = a.a.pl, Procedure = a.a.p, LinkedProcedure = a.lp });
        }

        public bool ShowLedgerInfo => !App.Config.ProcedureLedgerFiltering;

        public IEnumerable<IntervalType> IntervalTypes { get; }
    }
}
