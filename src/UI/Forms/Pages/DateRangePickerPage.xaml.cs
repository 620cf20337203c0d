/*
 * Lets the user pick a start and end date, starting from the date-range filter stored in
 * App.Settings. The constructor requires a callback, builds both commands and loads the saved
 * range through the property setters. It then makes the page its own binding context, so bindings
 * resolve against StartDate, EndDate and the two commands. Proceed checks the date order, saves
 * the range and passes it to the callback. Reset saves and passes the DateTime.MinValue/MaxValue
 * pair instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeTro.UI.Forms.Pages {
    using System.Runtime.CompilerServices;

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateRangePickerPage : ContentPage
    {
        private System.Action<DateTime, DateTime> _proceedAction;
        
        public DateRangePickerPage(System.Action<DateTime, DateTime> proceedAction)
        {
            // Rejects a null callback before any UI is built.
            _proceedAction = proceedAction ?? throw new ArgumentNullException(nameof(proceedAction));                
            this.InitializeComponent();

            this._proceedCommand = new Command(this.ExecuteProceedCommand);
            this._resetCommand = new Command(this.ExecuteResetCommand);

            // Assigning through the properties rather than the fields maps a stored
            // MinValue/MaxValue pair, as written by Reset, to today's date and raises change
            // notifications.
            var currentFilter = App.Settings.DateRangeFilter;
            this.StartDate = currentFilter.Item1;
            this.EndDate = currentFilter.Item2;

            BindingContext = this;
        }

        private DateTime _startDate = DateTime.Today.Date;
        public DateTime StartDate
        {
            get => this._startDate;
            set
            {
                if (value == this._startDate)
                {
                    return;
                }
                
                // MinValue and MaxValue are the no-filter pair written by Reset and would be
                // meaningless in a picker, so they fall back to today. Any other value is cut to
                // midnight, e.g. 14:30 on a day becomes 00:00 of that same day.
                if (value == DateTime.MinValue.Date || value == DateTime.MaxValue.Date)
                {
                    this._startDate = DateTime.Now.Date;
                }
                else
                {
                    this._startDate = value.Date;                    
                }
        
                this.OnPropertyChanged();
            }
        }

        private DateTime _endDate = DateTime.Today.Date;
        public DateTime EndDate
        {
            get => this._endDate;
            set
            {
                if (value == this._endDate)
                {
                    return;
                }

                // Same sentinel mapping and truncation as StartDate.
                if (value == DateTime.MinValue.Date || value == DateTime.MaxValue.Date)
                {
                    this._endDate = DateTime.Now.Date;
                }
                else
                {
                    this._endDate = value.Date;                    
                }
                this.OnPropertyChanged();
            }
        }

        private readonly Command _proceedCommand;
        public Command ProceedCommand => this._proceedCommand;

        private void ExecuteProceedCommand()
        {
            // Equal dates pass this check, giving a one-day range.
            if (this._startDate > this._endDate)
            {
                var message = "Starting date should not be later than ending date.";
                DisplayAlert("Invalid dates", message, "OK");
                return;
            }
            else if (this._endDate < this._startDate)
            {
                var message = "End date should not be earlier than starting date.";
                DisplayAlert("Invalid dates", message, "OK");
                return;
            }

            // The range is stored before the callback runs, so code reached from the callback
            // already sees the new filter in App.Settings.
            App.Settings.DateRangeFilter = (this._startDate, this._endDate);
            this._proceedAction?.Invoke(this._startDate, this._endDate);
        }

        private readonly Command _resetCommand;
        public Command ResetCommand => this._resetCommand;

        private void ExecuteResetCommand()
        {
            // Stores the pair the setters treat as a sentinel, so reopening the page shows today
            // for both dates.
            App.Settings.DateRangeFilter = (DateTime.MinValue.Date, DateTime.MaxValue.Date);

            this._proceedAction?.Invoke(DateTime.MinValue.Date, DateTime.MaxValue.Date);
        }
    }
}
