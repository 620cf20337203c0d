/*
 * Creates one instance of each person list view over a shared context and exposes them in an order
 * that depends on configuration. The order is evaluated each time All is enumerated, so a change
 * in SalesSupported is reflected on the next enumeration.
 */
using System;
using System.Collections.Generic;
using AldeTro.Data.DataContext;
using AldeTro.UI.PersonList.ViewBys;

namespace AldeTro.UI.PersonList
{
    public sealed class PersonViewByFactory
    {
        public PersonViewBy AllPeople { get; }

        public PersonViewBy Owners { get; }

        public PersonViewBy Suppliers { get; }

        public PersonViewBy Properties { get; }

        public IEnumerable<PersonViewBy> All
        {
            get
            {
                // With sales supported, All people comes first; otherwise it moves to the end
                // after Owners, Suppliers and Properties.
                if (App.Data.Config.SalesSupported())
                {
                    yield return AllPeople;
                    yield return Owners;
                    yield return Suppliers;
                    yield return Properties;
                }
                else
                {
                    yield return Owners;
                    yield return Suppliers;
                    yield return Properties;
                    yield return AllPeople;
                }
            }
        }

        public PersonViewByFactory(TalrotoSqlEntityContext context)
        {
            // The null check here comes before any view is constructed, although each view's base
            // constructor also rejects null.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            this.Owners = new OwnersViewBy(context);
            this.Suppliers = new SuppliersViewBy(context);
            this.Properties = new PropertiesViewBy(context);
            this.AllPeople = new AllPeopleViewBy(context);
        }
    }
}
