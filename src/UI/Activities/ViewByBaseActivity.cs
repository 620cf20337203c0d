using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AldeTro.UI.Dialogues;
using AldeTro.UI.ListTemplate;
using AldeTro.UI.ListTemplate.Contract;
using AldeTro.UI.ViewBy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AldeTro.UI.Activities
{
    /// <summary>
    /// Base for lists that can be viewed, sorted and filtered. The current view, sort and built
    /// list are static, so they outlive this activity and are shared by every activity closed over
    /// the same generic arguments.
    /// </summary>
    public abstract class ViewByBaseActivity<TEntity, TViewBy, TOrderBy, TListItemTemplate> : AldeTroListActivity
        where TViewBy : class, IViewBy<TEntity, TOrderBy, TListItemTemplate>
        where TOrderBy : OrderBy<TEntity, TListItemTemplate>
        where TListItemTemplate : ListItemTemplate<TEntity>
    {
        private readonly object __ctsLock = new object();

        /// <summary>
        /// Only the alias and title are stored; the getters match them back against
        /// SupportedViewBys and OrderByOptions, so those need unique aliases and titles.
        /// </summary>
        private static string ViewByAlias;  //the current ViewBy
        private static string OrderByTitle; //the current OrderBy

        protected TListItemTemplate[] Stubs { get; private set; }
        private static TableRoot CachedListAdapter;

        /// <summary>
        /// Guarded by __ctsLock. It is non-null only while a load is running.
        /// </summary>
        private CancellationTokenSource CTS;

        public abstract string RootTitle { get; }
        public TViewBy ViewBy
        {
            get
            {
                if (!string.IsNullOrEmpty(ViewByAlias)) //can we cheat?
                {
                    foreach (var viewBy in SupportedViewBys)
                        if (viewBy.Alias == ViewByAlias)
                            return viewBy;
                }

                // Null when nothing is chosen yet or when the stored alias matches none of
                // SupportedViewBys.
                return default(TViewBy);
            }

            private set
            {
                ViewByAlias = value == null ? null : value.Alias;
            }
        }

        public TOrderBy OrderBy
        {
            get
            {
                if (!string.IsNullOrEmpty(OrderByTitle)) //can we cheat?
                {
                    // A sort title means nothing without a view, since it is looked up in that
                    // view's options.
                    if (this.ViewBy == null)
                        return default(TOrderBy);

                    foreach (var orderBy in this.ViewBy.OrderByOptions)
                        if (orderBy.Title == OrderByTitle)
                            return orderBy;
                } 

                return default(TOrderBy);
            }

            private set
            {
                OrderByTitle = value == null ? null : value.Title;
            }
        }

        public abstract TViewBy[] SupportedViewBys { get; }

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            SetContentView(Resource.Layout.ScrollMenu);

            var listView = ListView;
            listView.FastScrollEnabled = true; //you can fast scroll with your finger

            //caching the list between activations saves us a lot of time
            if (CachedListAdapter != null && this.ViewBy!=null && OrderBy!=null)
            {
                ListAdapter = CachedListAdapter;
                this.Title = $"{RootTitle} ({ViewBy.Title})";
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Loads only when OnCreate had no usable cache; otherwise the cached list stays.
            if (CachedListAdapter == null || this.ViewBy == null || OrderBy==null)
                LoadItemsAsync();
        }

        protected abstract void OnEntitySelected(TEntity entity);

        protected override void OnDestroy()
        {
            lock(__ctsLock)
            {
                // Clearing Stubs stops a later load from reusing data from this instance.
                Stubs = null;

                if (CTS != null)
                {
                    // Cancels any query still running so its result is dropped rather than bound
                    // to a destroyed activity.
                    this.CTS.Cancel();
                    this.CTS.Dispose();
                    this.CTS = null;
                }
            }

            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.view:
                    {
                        var supportedViewByStrings = new List<string>();
                        var currentViewByString = string.Empty;

                        foreach (var viewBy in SupportedViewBys)
                        {
                            supportedViewByStrings.Add(viewBy.Title);

                            //which one is selected?
                            if (ViewBy != null && viewBy == ViewBy)
                                currentViewByString = viewBy.Title;
                        }

                        AlertDialog dialog = null;
                        dialog = new AlertDialog.Builder(this)
                            .SetTitle("View")
                            .SetSingleChoiceItems(supportedViewByStrings.ToArray(), supportedViewByStrings.IndexOf(currentViewByString), delegate (object sender, DialogClickEventArgs args)
                            {
                                //apply new selection
                                var viewBy = this.SupportedViewBys[args.Which];
                                // Keeps the current sort if the new view offers it; otherwise uses
                                // the new view's first option.
                                var orderBy = this.OrderBy;
                                if (orderBy==null || !viewBy.OrderByOptions.Contains(orderBy))
                                    orderBy = viewBy.OrderByOptions[0];

                                dialog.Dismiss();

                                // force is false, so the same view reorders its stubs and a
                                // different view runs a new query.
                                LoadItemsAsync(viewBy, orderBy, force: false);
                            })
                            .Create();

                        dialog.Show();
                        return true;
                    }

                case Resource.Id.sort:
                    {
                        // Sorting needs a view because the choices come from it.
                        if (this.ViewBy == null)
                            return true;

                        var orderByStrings = new List<string>();
                        var currentOrderByString = string.Empty;

                        foreach (var orderBy in this.ViewBy.OrderByOptions)
                        {
                            orderByStrings.Add(orderBy.Title);
                                        
                            //which one is selected?
                            if (this.OrderBy != null && orderBy == this.OrderBy)
                                currentOrderByString = orderBy.Title;
                        }

                        AlertDialog dialog = null;
                        dialog = new AlertDialog.Builder(this)
                            .SetTitle("Sort by")
                            .SetSingleChoiceItems(orderByStrings.ToArray(), orderByStrings.IndexOf(currentOrderByString), delegate (object s, DialogClickEventArgs e)
                            {
                                //apply new selection
                                var newOrderBy = this.ViewBy.OrderByOptions[e.Which];

                                dialog.Dismiss();

                                //no need to requery the data - just reorder our stubs
                                LoadItemsAsync(this.ViewBy, newOrderBy, force: false);
                            })
                            .Create();

                        dialog.Show();
                        return true;
                    }

                case Resource.Id.filter:
                    var dlg = new FilterDialogue(this,
                        () =>
                        {
                            // Filters change the data, so this always reloads from the database.
                            this.LoadItemsAsync();
                        });
                    dlg.ShowDialogue();
                    return true;

                case Resource.Id.search:
                    this.OnSearchRequested();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected void LoadItemsAsync() //not thread safe, always call from UI thread
        {
            // Redraws the action bar so titles such as the filter count update.
            this.InvalidateOptionsMenu(); //make it redraw the action bar so the user can see what's changing

            var viewBy = this.ViewBy;
            if (viewBy == null)
                viewBy = SupportedViewBys[0]; //defaults to first

            var orderBy = this.OrderBy;
            // The stored sort may belong to another view, so it falls back to the first option.
            if (orderBy == null || !viewBy.OrderByOptions.Contains(orderBy))
                orderBy = viewBy.OrderByOptions[0];

            LoadItemsAsync(viewBy, orderBy, force: true);
        }

        //set force to reload from database
        private void LoadItemsAsync(TViewBy viewBy, TOrderBy orderBy, bool force)
        {
            lock (this.__ctsLock)
            {
                var spinner = new LoadingSection();
                ListAdapter = spinner;

                Title = $"{RootTitle} ({viewBy.Title})";

                bool reuseItems = false;
                // Stubs are reused only for the same view with no load running, since a running
                // load is cancelled below. Otherwise ViewBy and OrderBy are cleared, so the cache
                // check fails until the new load finishes.
                if (ViewBy == viewBy && Stubs!=null && this.CTS == null) //no point requerying the same data, re-ordering will be enough
                {
                    reuseItems = true;
                }
                else //invalidate the cached data
                {
                    //dispose of the list when this view/order by is requested
                    this.ViewBy = null;
                    this.OrderBy = null;
                }

                //cancel any other cancellations that we might already have begun. They are obsolete.
                if(this.CTS!=null)
                   this.CTS.Cancel();

                this.CTS = new CancellationTokenSource();

                // Every load, reorders included, has its own source so a later load can cancel it.
                var cts = this.CTS;
                var token = cts.Token;

                Task.Factory.StartNew(() =>
                {
                    TListItemTemplate[] newStubs = null;
                    if (reuseItems && !force)
                        newStubs = this.Stubs;

                    if (newStubs == null)
                        newStubs = viewBy.GetAllScrollListItems(token, null).ToArray();

                    //sorting can be heavy, so it runs here on the background thread
                    newStubs = newStubs.OrderBy(i => i, orderBy.Comparer).ToArray();

                    return newStubs;
                }).ContinueWith((t) =>
                {
                    RunOnUiThread(() =>
                    {


                        lock (this.__ctsLock)
                        {
                            try
                            {
                                if (t.IsCanceled)
                                {
                                    return;
                                }

                                // Cancellation thrown inside GetAllScrollListItems arrives wrapped
                                // in an AggregateException instead of marking the task cancelled.
                                if (t.Exception != null && t.Exception.InnerExceptions[0] is OperationCanceledException)
                                {
                                    return;
                                }

                                //if not already cancelled, set these, because we are about to load
                                if (!token.IsCancellationRequested)
                                {
                                    this.ViewBy = viewBy;
                                    this.OrderBy = orderBy;
                                    // Result rethrows any other fault from the background task.
                                    this.Stubs = t.Result;
                                    BindViewBy();
                                }
                            }
                            finally
                            {
                                //cleanup the cancellation token source
                                cts.Dispose();
                                if (this.CTS == cts)
                                {
                                    this.CTS = null;
                                }
                            }
                        }
                    });
                });
            }
        }

        private void BindViewBy() //runs on UIThread
        {
            if (this.ViewBy == null)
                throw new Exception("View binding failed: _viewBy is null.");
            if (this.OrderBy == null)
                throw new Exception("View binding failed: _orderBy is null.");
            if (this.Stubs == null)
                throw new Exception("View binding failed: Stubs is null.");

            var newRoot = new TableRoot();

            CreateList(newRoot);

            //create the new adapter
            this.ListAdapter = newRoot;

            // Cache the current list for when the user navigates forward and back again
            DoCacheListAdapter(newRoot);
        }

        /// <summary>
        /// Override from the derived class to change how the list is cached.
        /// </summary>
        protected virtual void DoCacheListAdapter(TableRoot newRoot)
        {
            // Static, so the next activity of this type shows this list without reloading.
            CachedListAdapter = newRoot;
        }

        /// <summary>
        /// Override from the derived class if you want to add a heading row (for example).
        /// </summary>
        protected virtual void CreateList(TableRoot newRoot)
        {
            // Sections are cut whenever the first letter changes, so the stubs must already be
            // sorted by the same key the selector uses.
            TableSection tableSection = null;
            foreach (var stub in Stubs)
            {
                var firstLetter = OrderBy.FirstLetterSelector(stub);
                if (tableSection == null || tableSection.Caption != firstLetter)
                {
                    tableSection = new TableSection(firstLetter);
                    newRoot.Add(tableSection);
                }

                var cell = new TextCell(stub.PrimaryText, stub.SecondaryText);

                // A local copy so each Tapped handler keeps its own entity. The cached list outlives
                // this activity, so a tap goes to the activity on top.
                var entity = stub.Entity;
                cell.Tapped += () => (AldeTroApplication.TopLevelActivity as ViewByBaseActivity<TEntity, TViewBy, TOrderBy, TListItemTemplate>)?.OnEntitySelected(entity);

                tableSection.Add(cell);
            }
        }

        public static void ClearListCache()
        {
            if (CachedListAdapter != null)
            {
                // Disposes the shared list before dropping it; afterwards the next OnStart loads
                // again.
                CachedListAdapter.Dispose();
                CachedListAdapter = null;
            }
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var filter = menu.FindItem(Resource.Id.filter);
            if (filter != null)
            {
                var activeFilters = UIUtil.GetActiveFilterCount();
                var title = activeFilters == 0 ? "Filter" : string.Format("Filter ({0})", activeFilters);
                filter.SetTitle(title);
            }

            return base.OnPrepareOptionsMenu(menu);
        }
    }
}
