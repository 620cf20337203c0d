/*
 * Checks two microchip rules. PerformStudbookLookupAfterMicrochipRead depends on the settings'
 * provider ID and country. MicrochipResponders is a registry: All yields the most recently
 * registered responder first, and Deregister throws InvalidOperationException for a responder that
 * is not registered.
 */
using System;
using System.Linq;
using AldeTro.Composites;
using AldeTro.UI;
using Xunit;

namespace AldeTro.Tests.Rules
{
    /// <summary>
    /// The rules a microchip read rests on: who gets the studbook check, and which screen takes
    /// the horse.
    /// </summary>
    public class MicrochipRulesTests
    {
        /// <summary>
        /// Only provider 20 with "AU" looks up. The lowercase "uk" turns the lookup off, and the
        /// other providers are off even with AU.
        /// </summary>
        [Theory]
        [InlineData(20, "AU", true)]
        [InlineData(20, "uk", false)]
        [InlineData(2, "AU", false)]
        [InlineData(889, "AU", false)]
        [InlineData(452, "AU", false)]
        [InlineData(993, "AU", false)]
        public void StudbookLookUpIsOffForUkSalesAndSomeProviders(int provider, string country, bool lookUp)
        {
            var config = new AldeTroUserSettings { ServiceProviderID = provider, Country = country };

            Assert.Equal(lookUp, config.PerformStudbookLookupAfterMicrochipRead());
        }

        /// <summary>
        /// The responder always answers true; the test compares only object identity.
        /// </summary>
        sealed class Responder : IMicrochipResponder
        {
            public bool MicrochipRead(Horse horse) => true;
        }

        [Fact]
        public void NewestResponderComesFirstAndAnUnbalancedDeregisterThrows()
        {
            var older = new Responder();
            var newer = new Responder();
            MicrochipResponders.Register(older);
            MicrochipResponders.Register(newer);
            try
            {
                Assert.Same(newer, MicrochipResponders.All.First());
            }
            finally
            {
                // Both are deregistered in finally, newest first, so the registry loses them even
                // if the assert fails.
                MicrochipResponders.Deregister(newer);
                MicrochipResponders.Deregister(older);
            }

            // older was already removed above, so a second Deregister throws.
            Assert.Throws<InvalidOperationException>(() => MicrochipResponders.Deregister(older));
        }
    }
}
