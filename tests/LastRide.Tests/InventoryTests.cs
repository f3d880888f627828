/*
 * Checks that Inventory.TryTake either takes the whole amount or nothing, and that
 * InventoryChanged events report each change as a signed delta.
 */
using LastRide.Core;
using LastRide.Fire;
using UnityEngine;
using Xunit;

namespace LastRide.Tests
{
    public class InventoryTests
    {
        [Fact]
        public void TryTakeIsAllOrNothing()
        {
            EventBusRegistry.ClearAll();
            int lastDelta = 0, events = 0;
            EventBus<InventoryChanged>.Subscribe(e => { events++; lastDelta = e.Delta; });
            var fuel = ScriptableObject.CreateInstance<FuelType>();
            var inv = new Inventory();
            inv.Add(fuel, 2);
            Assert.False(inv.TryTake(fuel, 3));
            Assert.Equal(2, inv.Count(fuel));
            // Only the Add raised an event, because the refused take of 3 out of 2 changed
            // nothing.
            Assert.Equal(1, events);
            Assert.True(inv.TryTake(fuel, 2));
            Assert.Equal(0, inv.Count(fuel));
            // Taking both units is reported as a delta of −2.
            Assert.Equal(-2, lastDelta);
            Assert.False(inv.TryTake(fuel));
        }
    }
}
